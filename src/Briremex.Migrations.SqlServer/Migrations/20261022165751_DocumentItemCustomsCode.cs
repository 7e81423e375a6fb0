/*
 * EF Core migration that adds a nullable CustomsCode text column to DocumentItems on upgrade and
 * removes it on rollback.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261022165751_DocumentItemCustomsCode")]
public partial class DocumentItemCustomsCode : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Nullable, so existing rows get NULL and need no default value.
        migrationBuilder.AddColumn<string>("CustomsCode", "DocumentItems", "nvarchar(max)", nullable: true);
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Rollback discards any stored customs codes.
        migrationBuilder.DropColumn("CustomsCode", "DocumentItems");
    }
}
