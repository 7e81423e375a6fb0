/*
 * Adds a nullable AccountingDate column to the Documents table of the SQLite schema, and removes
 * it again when the migration is rolled back.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
namespace Briremex.Migrations.Sqlite.Migrations
{
    [global::Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(global::Briremex.Api.Data.AppDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20261014170955_DocumentAccountingDate")]
    public partial class DocumentAccountingDate : global::Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite has no date column type, so the DateOnly value is kept as TEXT; being
            // nullable, existing rows simply get NULL and need no default.
            migrationBuilder.AddColumn<global::System.DateOnly>(
                name: "AccountingDate",
                table: "Documents",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Undoes Up; any accounting dates already stored are lost with the column.
            migrationBuilder.DropColumn(
                name: "AccountingDate",
                table: "Documents");
        }
    }
}
#pragma warning restore CA1814 // Prefer jagged arrays over multidimensional
