/*
 * Adds a nullable text column CustomsCode to the DocumentItems table when applied, and removes it
 * again when the migration is rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261022165745_DocumentItemCustomsCode")]
    public partial class DocumentItemCustomsCode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column needs no default, so rows already in DocumentItems get
            // null rather than failing the migration.
            migrationBuilder.AddColumn<string>(
                name: "CustomsCode",
                table: "DocumentItems",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rollback discards every CustomsCode value stored since Up ran; re-applying Up brings
            // the column back empty.
            migrationBuilder.DropColumn(
                name: "CustomsCode",
                table: "DocumentItems");
        }
    }
}
