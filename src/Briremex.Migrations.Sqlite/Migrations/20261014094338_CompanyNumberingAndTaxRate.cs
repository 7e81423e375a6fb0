/*
 * Adds two columns to the Companies table when the migration is applied, and Up and Down are exact
 * inverses so rolling back restores the previous schema.
 */
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261014094338_CompanyNumberingAndTaxRate")]
    public partial class CompanyNumberingAndTaxRate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Stored as SQLite TEXT with precision 18 and scale 4. It is nullable, so existing
            // rows simply get NULL.
            migrationBuilder.AddColumn<decimal>(
                name: "IncomeTaxRatePercent",
                table: "Companies",
                type: "TEXT",
                precision: 18,
                scale: 4,
                nullable: true);

            // The column is NOT NULL, so the default of false is what fills every existing row.
            migrationBuilder.AddColumn<bool>(
                name: "ManualDocumentNumbers",
                table: "Companies",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the columns discards any values already stored in them.
            migrationBuilder.DropColumn(
                name: "IncomeTaxRatePercent",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "ManualDocumentNumbers",
                table: "Companies");
        }
    }
}
