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
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.AddColumn<bool>(
            name: "IsComputed",
            table: "IncomeTaxLines",
            type: "INTEGER",
            nullable: false,
            defaultValue: false);

        migrationBuilder.AddColumn<int>(
            name: "LedgerAccountId",
            table: "IncomeTaxLines",
            type: "INTEGER",
            nullable: false,
            defaultValue: 0);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropColumn(
            name: "IsComputed",
            table: "IncomeTaxLines");

        migrationBuilder.DropColumn(
            name: "LedgerAccountId",
            table: "IncomeTaxLines");
    }
}
