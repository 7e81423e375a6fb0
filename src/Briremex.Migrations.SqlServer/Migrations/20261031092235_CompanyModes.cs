/*
 * Adds two required columns to the Companies table, an integer AccountingSystem and a bit
 * PayrollEnabled, when the migration is applied, and drops both when it is reverted.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.SqlServer.Metadata;
using Briremex.Api.Data;
#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261031092235_CompanyModes")]
    public partial class CompanyModes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, the default of 0 fills it for every existing
            // company row.
            migrationBuilder.AddColumn<int>(
                name: "AccountingSystem",
                table: "Companies",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Existing rows get false, so payroll stays off for them until it is set.
            migrationBuilder.AddColumn<bool>(
                name: "PayrollEnabled",
                table: "Companies",
                type: "bit",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping discards stored values, so reverting and reapplying resets every row to the
            // defaults above.
            migrationBuilder.DropColumn(
                name: "AccountingSystem",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "PayrollEnabled",
                table: "Companies");
        }
    }
}
