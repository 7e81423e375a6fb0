/*
 * Schema migration for the SQLite store: Up adds four nullable columns and Down drops the same
 * four, so the two methods must stay in step. Users gains one timestamp, and Companies gains two
 * timestamps and one string. Every column is nullable, so existing rows take NULL and need no
 * default.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261020094523_G008CompanySoftDeleteUserDeactivation")]
    public partial class G008CompanySoftDeleteUserDeactivation : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The DateTime values are kept in a TEXT column because SQLite has no native date
            // type.
            migrationBuilder.AddColumn<DateTime>(
                name: "DeactivatedAt",
                table: "Users",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "ArchivedAt",
                table: "Companies",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "DeletedAt",
                table: "Companies",
                type: "TEXT",
                nullable: true);

            // DeletedBy is plain text with no foreign key, so no constraint ties it to another
            // table.
            migrationBuilder.AddColumn<string>(
                name: "DeletedBy",
                table: "Companies",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down removes exactly the columns Up added, and any values stored in them are lost on
            // rollback.
            migrationBuilder.DropColumn(
                name: "DeactivatedAt",
                table: "Users");

            migrationBuilder.DropColumn(
                name: "ArchivedAt",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "DeletedAt",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "DeletedBy",
                table: "Companies");
        }
    }
}
