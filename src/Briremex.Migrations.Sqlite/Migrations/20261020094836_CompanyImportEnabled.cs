/*
 * Adds a required boolean ImportEnabled column to the SQLite Companies table, and removes it on
 * rollback.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261020094836_CompanyImportEnabled")]
    public partial class CompanyImportEnabled : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite stores the flag as INTEGER, and the false default fills existing rows, which
            // NOT NULL would otherwise reject.
            migrationBuilder.AddColumn<bool>(
                name: "ImportEnabled",
                table: "Companies",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards stored flags, so re-applying Up resets every company to
            // false.
            migrationBuilder.DropColumn(
                name: "ImportEnabled",
                table: "Companies");
        }
    }
}
