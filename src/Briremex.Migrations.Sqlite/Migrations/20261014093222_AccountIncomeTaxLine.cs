/*
 * Adds a nullable TEXT column IncomeTaxLine to the Accounts table in Up, and removes it again in
 * Down.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261014093222_AccountIncomeTaxLine")]
public partial class AccountIncomeTaxLine : Migration
{

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing Accounts rows need no default value and simply read null.
        migrationBuilder.AddColumn<string>(
            name: "IncomeTaxLine",
            table: "Accounts",
            type: "TEXT",
            nullable: true);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards any values written to it since Up ran.
        migrationBuilder.DropColumn(
            name: "IncomeTaxLine",
            table: "Accounts");
    }
}
