/*
 * Adds the VehicleTaxRates table to a SQL Server database for AppDbContext and removes it on
 * rollback. The migration id in the attribute sets where it runs in the migration order, and Down
 * reverses Up exactly.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261014071000_VehicleTax")]
public partial class VehicleTax : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // All columns are non-nullable, so every insert must supply each value; the decimal(18,4)
        // columns keep four fractional digits, for example 1234.5678.
        migrationBuilder.CreateTable(
            name: "VehicleTaxRates",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                AnnualRate = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                Axles = table.Column<int>(type: "int", nullable: false),
                Kind = table.Column<int>(type: "int", nullable: false),
                SortOrder = table.Column<int>(type: "int", nullable: false),
                UpTo = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                // Only the primary key on Id is declared as a constraint here.
                table.PrimaryKey("PK_VehicleTaxRates", x => x.Id);
            });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table also deletes every rate row stored in it.
        migrationBuilder.DropTable(
            name: "VehicleTaxRates");
    }
}
