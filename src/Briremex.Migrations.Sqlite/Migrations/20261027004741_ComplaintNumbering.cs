/*
 * Adds per-company complaint numbering to the Complaints table: Up adds Sequence and Year columns,
 * numbers existing rows per company, then enforces uniqueness of (CompanyId, Year, Sequence); Down
 * removes the index and both columns.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#pragma warning disable CA1861

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261027004741_ComplaintNumbering")]
    public partial class ComplaintNumbering : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "Complaints",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "Year",
                table: "Complaints",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Each row's Sequence becomes the count of same-company rows whose rowid is at or
            // below its own, so rowids 3, 7 and 9 get 1, 2 and 3; Year stays 0 for existing rows.
            migrationBuilder.Sql(
                "UPDATE \"Complaints\" SET \"Sequence\" = (SELECT COUNT(*) FROM \"Complaints\" AS c2 " +
                "WHERE c2.\"CompanyId\" = \"Complaints\".\"CompanyId\" AND c2.rowid <= \"Complaints\".rowid);");

            // This runs after the backfill because, while every row still had Sequence 0 and Year
            // 0, any company with two complaints would violate this index.
            migrationBuilder.CreateIndex(
                name: "IX_Complaints_CompanyId_Year_Sequence",
                table: "Complaints",
                columns: new[] { "CompanyId", "Year", "Sequence" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped first because it references both columns.
            migrationBuilder.DropIndex(
                name: "IX_Complaints_CompanyId_Year_Sequence",
                table: "Complaints");

            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "Complaints");

            migrationBuilder.DropColumn(
                name: "Year",
                table: "Complaints");
        }
    }
}
