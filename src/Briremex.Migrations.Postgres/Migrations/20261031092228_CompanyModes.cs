/*
 * Schema migration that adds two required columns to the Companies table in Up and drops them
 * again in Down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261031092228_CompanyModes")]
    public partial class CompanyModes : Migration
    {
        public CompanyModes() { }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so rows that already exist need a value, and each
            // existing company gets 0.
            migrationBuilder.AddColumn<int>(
                name: "AccountingSystem",
                table: "Companies",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Existing companies start with false here.
            migrationBuilder.AddColumn<bool>(
                name: "PayrollEnabled",
                table: "Companies",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, so rolling back and then reapplying
            // resets every company to 0.
            migrationBuilder.DropColumn(
                name: "AccountingSystem",
                table: "Companies");

            // Any stored flags are lost as well.
            migrationBuilder.DropColumn(
                name: "PayrollEnabled",
                table: "Companies");
        }
    }
}
