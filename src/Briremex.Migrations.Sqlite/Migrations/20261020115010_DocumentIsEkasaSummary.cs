/*
 * Adds a required boolean IsEkasaSummary column to the Documents table for the SQLite provider,
 * and removes it again when the migration is rolled back.
 */
using Briremex.Api.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261020115010_DocumentIsEkasaSummary")]
    public partial class DocumentIsEkasaSummary : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows need a value for a non-null column, so each one gets false (stored as
            // 0, since SQLite keeps booleans in INTEGER columns).
            migrationBuilder.AddColumn<bool>(
                name: "IsEkasaSummary",
                table: "Documents",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Any flag values set since Up are lost here, and reapplying Up resets every row to
            // false.
            migrationBuilder.DropColumn(
                name: "IsEkasaSummary",
                table: "Documents");
        }
    }
}
