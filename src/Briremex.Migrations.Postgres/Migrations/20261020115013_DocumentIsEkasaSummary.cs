/*
 * Schema migration that gives the Documents table a non-null boolean IsEkasaSummary column on Up
 * and removes it on Down.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.Postgres.Migrations;

/// <inheritdoc />
[DbContext(typeof(AppDbContext))]
[Migration("20261020115013_DocumentIsEkasaSummary")]
public partial class DocumentIsEkasaSummary : Migration {
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // The false default fills the new non-null column for rows that already exist, which would
        // otherwise block adding it.
        migrationBuilder.AddColumn<bool>(
            name: "IsEkasaSummary",
            table: "Documents",
            type: "boolean",
            nullable: false,
            defaultValue: false);
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the column loses any values written to it since Up ran.
        migrationBuilder.DropColumn(
            name: "IsEkasaSummary",
            table: "Documents");
    }
}
