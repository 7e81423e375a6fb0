/*
 * An EF Core migration for SQL Server that adds a nullable text column, IncomeTaxLine, to the
 * Accounts table in Up and removes it in Down.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261014093225_AccountIncomeTaxLine")]
    public partial class AccountIncomeTaxLine : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing Accounts rows get NULL and no default value
            // is needed.
            migrationBuilder.AddColumn<string>(
                name: "IncomeTaxLine",
                table: "Accounts",
                type: "nvarchar(max)",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column on rollback discards every value stored in it.
            migrationBuilder.DropColumn(
                name: "IncomeTaxLine",
                table: "Accounts");
        }
    }
}
