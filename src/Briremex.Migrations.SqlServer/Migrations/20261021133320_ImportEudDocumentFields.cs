/*
 * Adds two nullable string columns to Documents and one to DocumentItems, plus a composite index
 * on Documents by CompanyId and ImportKey; Down reverses these steps.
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
    [Migration("20261021133320_ImportEudDocumentFields")]
    public partial class ImportEudDocumentFields : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows simply get NULL and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "CounterAccount",
                table: "Documents",
                type: "nvarchar(max)",
                nullable: true);

            // Sized to nvarchar(450) rather than max because SQL Server cannot use an
            // nvarchar(max) column as an index key.
            migrationBuilder.AddColumn<string>(
                name: "ImportKey",
                table: "Documents",
                type: "nvarchar(450)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "VatSumType",
                table: "DocumentItems",
                type: "nvarchar(max)",
                nullable: true);

            // Not unique, so repeated CompanyId and ImportKey pairs and many NULL keys are
            // allowed.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_CompanyId_ImportKey",
                table: "Documents",
                columns: new[] { "CompanyId", "ImportKey" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index must go before ImportKey is dropped, because SQL Server refuses to drop a
            // column that an index still references.
            migrationBuilder.DropIndex(
                name: "IX_Documents_CompanyId_ImportKey",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "CounterAccount",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "ImportKey",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "VatSumType",
                table: "DocumentItems");
        }
    }
}
