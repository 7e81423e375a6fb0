/*
 * Adds a nullable boolean IsSimplifiedInvoice column to the Documents table when applied, and Down
 * drops it again so rolling back restores the earlier schema.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Briremex.Api.Data;


#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261019211721_DocumentIsSimplifiedInvoice")]
    public partial class DocumentIsSimplifiedInvoice : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows take NULL and need no default value;
            // SQL Server stores the bool as bit.
            migrationBuilder.AddColumn<bool>(
                name: "IsSimplifiedInvoice",
                table: "Documents",
                type: "bit",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every value stored in it.
            migrationBuilder.DropColumn(
                name: "IsSimplifiedInvoice",
                table: "Documents");
        }
    }
}
