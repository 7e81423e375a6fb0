/*
 * Adds a nullable text column, FxEvidenceJson, to the CashRegisterClosings table, and removes it
 * again when the migration is rolled back.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261128131011_CashRegisterYearEndFx")]
public partial class CashRegisterYearEndFx : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing closing rows stay valid and simply hold NULL without needing a
        // default value.
        migrationBuilder.AddColumn<string>(
            name: "FxEvidenceJson",
            table: "CashRegisterClosings",
            type: "nvarchar(max)",
            nullable: true);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards whatever values were stored in it.
        migrationBuilder.DropColumn(
            name: "FxEvidenceJson",
            table: "CashRegisterClosings");
    }
}
