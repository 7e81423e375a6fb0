/*
 * Adds a nullable boolean IsSimplifiedInvoice column to the PostgreSQL Documents table and drops
 * it on rollback.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.Postgres.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261019211716_DocumentIsSimplifiedInvoice")]
    public partial class DocumentIsSimplifiedInvoice : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so existing Documents rows get NULL rather than false.
            _ = migrationBuilder.AddColumn<bool>(
                name: "IsSimplifiedInvoice",
                table: "Documents",
                type: "boolean",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards every stored value; reapplying Up restores the column as NULL
            // only.
            _ = migrationBuilder.DropColumn(
                name: "IsSimplifiedInvoice",
                table: "Documents");
        }
    }
}
