/*
 * Adds a nullable TEXT column CustomsCode to the DocumentItems table of the SQLite schema, and
 * Down removes it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261022165739_DocumentItemCustomsCode")]
    public partial class DocumentItemCustomsCode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, existing rows receive NULL and need no default value.
            migrationBuilder.AddColumn<string>("CustomsCode", "DocumentItems", "TEXT", nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any customs codes stored in it.
            migrationBuilder.DropColumn("CustomsCode", "DocumentItems");
        }
    }
}
