using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261022165739_DocumentItemCustomsCode")]
    public partial class DocumentItemCustomsCode : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "CustomsCode",
                table: "DocumentItems",
                type: "TEXT",
                nullable: true);

            migrationBuilder.Sql("""
                                 UPDATE "DocumentItems"
                                 SET "CustomsCode" = (
                                     SELECT ProductVariants.CustomsCode
                                     FROM ProductVariants
                                     WHERE ProductVariants.ID = DocumentItems.ProductVariantID
                                 )
                                 WHERE "ProductVariantID" IS NOT NULL;
                                 """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "CustomsCode",
                table: "DocumentItems");
        }
    }
}
