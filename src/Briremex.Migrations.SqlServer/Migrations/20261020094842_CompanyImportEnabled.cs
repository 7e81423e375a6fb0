/*
 * Adds a required boolean ImportEnabled column to the Companies table on SQL Server, and Down
 * removes it again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261020094842_CompanyImportEnabled")]
    public partial class CompanyImportEnabled : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the false default is what fills it for every
            // existing company row when Up runs.
            migrationBuilder.AddColumn<bool>(
                name: "ImportEnabled",
                table: "Companies",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards its stored values, so running Up again resets every
            // company to false.
            migrationBuilder.DropColumn(
                name: "ImportEnabled",
                table: "Companies");
        }
    }
}
