/*
 * Changes the SQLite schema for AppDbContext: Up adds a required text SecurityStamp column to
 * Users, and Down drops it again.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

/// <inheritdoc />
[DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261017082934_SecurityStampAndPostingConcurrency")]
public partial class SecurityStampAndPostingConcurrency : Migration
{

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Because the column is non-nullable, a default is supplied so that rows already in Users
        // receive a value when the column is added.
        migrationBuilder.AddColumn<string>(
            name: "SecurityStamp",
            table: "Users",
            type: "TEXT",
            nullable: false,
            defaultValue: "");
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column discards every stored stamp, and rerunning Up does not restore them.
        migrationBuilder.DropColumn(
            name: "SecurityStamp",
            table: "Users");
    }
}
