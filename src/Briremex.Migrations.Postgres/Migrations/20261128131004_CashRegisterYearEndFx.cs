/*
 * Registers an Entity Framework Core schema migration for AppDbContext whose Up and Down steps
 * mirror each other, so applying then reverting it restores the earlier table shape.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <summary>
    /// Adds the nullable FxEvidenceJson column to CashRegisterClosings.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20261128131004_CashRegisterYearEndFx")]
    public partial class CashRegisterYearEndFx : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable lets existing closing rows stay valid with no default value; they
            // read back as null.
            migrationBuilder.AddColumn<string>(
                name: "FxEvidenceJson",
                table: "CashRegisterClosings",
                type: "text",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any JSON already stored in this column.
            migrationBuilder.DropColumn(
                name: "FxEvidenceJson",
                table: "CashRegisterClosings");
        }
    }
}
