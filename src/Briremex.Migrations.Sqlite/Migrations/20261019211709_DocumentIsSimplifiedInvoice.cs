/*
 * Adds a nullable IsSimplifiedInvoice flag to the SQLite Documents table, and Down drops it to
 * revert.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261019211709_DocumentIsSimplifiedInvoice")]
    public partial class DocumentIsSimplifiedInvoice : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Stored as INTEGER since SQLite lacks a boolean type; nullable, so existing rows get
            // NULL without a default.
            migrationBuilder.AddColumn<bool>(
                name: "IsSimplifiedInvoice",
                table: "Documents",
                type: "INTEGER",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback discards any stored flag values.
            migrationBuilder.DropColumn(
                name: "IsSimplifiedInvoice",
                table: "Documents");
        }
    }
}
