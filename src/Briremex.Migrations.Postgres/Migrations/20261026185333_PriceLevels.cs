/*
 * Adds price levels to the schema. It creates a PriceLevels table and gives Partners and Companies
 * nullable uuid columns that point at it, each with an index and a foreign key. Up creates the
 * columns and the table before the foreign keys, because a key needs both ends to exist. Down
 * undoes this in reverse: it drops the keys first, then the table, the indexes and the columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261026185333_PriceLevels")]
    public partial class PriceLevels : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing partner rows need no default value and start with no price
            // level.
            migrationBuilder.AddColumn<Guid>(
                name: "PriceLevelId",
                table: "Partners",
                type: "uuid",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "DefaultPriceLevelId",
                table: "Companies",
                type: "uuid",
                nullable: true);

            // Percent is numeric(18,4), so it holds up to 14 integer digits and 4 decimals: a
            // value of 12.5 is stored as 12.5000. Kind is a plain integer column with no check
            // constraint.
            migrationBuilder.CreateTable(
                name: "PriceLevels",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "text", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    IsDefault = table.Column<bool>(type: "boolean", nullable: false),
                    Kind = table.Column<int>(type: "integer", nullable: false),
                    Name = table.Column<string>(type: "text", nullable: false),
                    Percent = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PriceLevels", x => x.Id);
                });

            // Indexes on the referencing columns make it fast to look up partners or companies by
            // level and to clear those references when a level is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Partners_PriceLevelId",
                table: "Partners",
                column: "PriceLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_Companies_DefaultPriceLevelId",
                table: "Companies",
                column: "DefaultPriceLevelId");

            // With SetNull, deleting a price level clears each company's DefaultPriceLevelId
            // rather than blocking the delete or removing the company.
            migrationBuilder.AddForeignKey(
                name: "FK_Companies_PriceLevels_DefaultPriceLevelId",
                table: "Companies",
                column: "DefaultPriceLevelId",
                principalTable: "PriceLevels",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            migrationBuilder.AddForeignKey(
                name: "FK_Partners_PriceLevels_PriceLevelId",
                table: "Partners",
                column: "PriceLevelId",
                principalTable: "PriceLevels",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys must go before the table they reference, or dropping PriceLevels
            // would fail.
            migrationBuilder.DropForeignKey(
                name: "FK_Companies_PriceLevels_DefaultPriceLevelId",
                table: "Companies");

            migrationBuilder.DropForeignKey(
                name: "FK_Partners_PriceLevels_PriceLevelId",
                table: "Partners");

            migrationBuilder.DropTable(
                name: "PriceLevels");

            // Each index is dropped before the column it covers.
            migrationBuilder.DropIndex(
                name: "IX_Partners_PriceLevelId",
                table: "Partners");

            migrationBuilder.DropIndex(
                name: "IX_Companies_DefaultPriceLevelId",
                table: "Companies");

            // Dropping these columns loses every partner's and company's price level assignment,
            // and running Up again does not restore it.
            migrationBuilder.DropColumn(
                name: "PriceLevelId",
                table: "Partners");

            migrationBuilder.DropColumn(
                name: "DefaultPriceLevelId",
                table: "Companies");
        }
    }
}
