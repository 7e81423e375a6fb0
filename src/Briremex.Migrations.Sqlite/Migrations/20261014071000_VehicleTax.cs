/*
 * Creates the VehicleTaxRates table in SQLite, and Down drops it again. The EF Core SQLite
 * provider stores Guids and decimals as TEXT and ints as INTEGER, so the database does not enforce
 * the declared precision of 18 and scale of 4.
 */
using System;
using Briremex.Api.Data;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261014071000_VehicleTax")]
    /// <inheritdoc />
    public partial class VehicleTax : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "VehicleTaxRates",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    AnnualRate = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    Axles = table.Column<int>(type: "INTEGER", nullable: false),
                    Kind = table.Column<int>(type: "INTEGER", nullable: false),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false),
                    UpTo = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The table has only a primary key. CompanyId has no index and no foreign key,
                    // so nothing in the database ties a rate to a company or rules out duplicate
                    // rows.
                    table.PrimaryKey("PK_VehicleTaxRates", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table on rollback discards every stored rate.
            migrationBuilder.DropTable(
                name: "VehicleTaxRates");
        }
    }
}
