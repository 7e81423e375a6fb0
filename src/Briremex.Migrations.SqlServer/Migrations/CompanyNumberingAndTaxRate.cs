/*
 * Adds two columns to the Companies table when the migration is applied and drops them again when
 * it is rolled back, with Down undoing exactly what Up adds.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.SqlServer.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261014094342_CompanyNumberingAndTaxRate")]
    public partial class CompanyNumberingAndTaxRate : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows get NULL; decimal(18,4) keeps four digits after the
            // point, so 12.5 is stored as 12.5000.
            migrationBuilder.AddColumn<decimal>(
                name: "IncomeTaxRatePercent",
                table: "Companies",
                type: "decimal(18,4)",
                precision: 18,
                scale: 4,
                nullable: true);

            // Non-nullable, so the default of false fills every existing row.
            migrationBuilder.AddColumn<bool>(
                name: "ManualDocumentNumbers",
                table: "Companies",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values stored in them.
            migrationBuilder.DropColumn(
                name: "IncomeTaxRatePercent",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "ManualDocumentNumbers",
                table: "Companies");
        }
    }
}
