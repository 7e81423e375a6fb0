/*
 * Adds per-company yearly numbering to complaints: two integer columns, a backfill that numbers
 * existing rows, and a unique index over company, year and sequence, which Down removes in reverse
 * order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261027004746_ComplaintNumbering")]
    public partial class ComplaintNumbering : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "Complaints",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Existing rows get Year 0 here, so the backfill below groups them by company alone.
            migrationBuilder.AddColumn<int>(
                name: "Year",
                table: "Complaints",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Numbers rows from 1 within each company and year in physical row order (ctid); a
            // company with three complaints gets 1, 2 and 3.
            migrationBuilder.Sql(@"UPDATE ""Complaints"" AS c SET ""Sequence"" = n.rn FROM (SELECT ctid, ROW_NUMBER() OVER (PARTITION BY ""CompanyId"", ""Year"" ORDER BY ctid) AS rn FROM ""Complaints"") AS n WHERE c.ctid = n.ctid;");

            // Must follow the backfill, since while every Sequence is 0, two complaints of one
            // company would collide and the index could not be built.
            migrationBuilder.CreateIndex(
                name: "IX_Complaints_CompanyId_Year_Sequence",
                table: "Complaints",
                columns: new[] { "CompanyId", "Year", "Sequence" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes first because it covers both columns dropped next.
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
