/*
 * EF Core migration for SQLite that adds a nullable FxEvidenceJson text column to the
 * CashRegisterClosings table on upgrade and removes it on downgrade.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261128130957_CashRegisterYearEndFx")]
    /// <inheritdoc />
    public partial class CashRegisterYearEndFx : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing closing rows stay valid and simply hold no
            // value.
            migrationBuilder.AddColumn<string>(
                name: "FxEvidenceJson",
                table: "CashRegisterClosings",
                type: "TEXT",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back drops the column, discarding any data stored in it.
            migrationBuilder.DropColumn(
                name: "FxEvidenceJson",
                table: "CashRegisterClosings");
        }
    }
}
