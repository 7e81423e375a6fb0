/*
 * Adds an income tax return table to the SQLite schema, keyed by an Id, with a unique index that
 * allows one row per company and year. Up builds the table and then its index; Down reverses it by
 * dropping the table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261014072829_IncomeTax")]
    public partial class IncomeTax : Microsoft.EntityFrameworkCore.Migrations.Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite stores the Guid and decimal columns as TEXT, so the precision 18 and scale 4
            // settings are only model metadata here. Note is the only column that can be null.
            migrationBuilder.CreateTable(
                name: "IncomeTaxReturns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    AdjustmentsJson = table.Column<string>(type: "TEXT", nullable: false),
                    LossDeduction = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    NonDeductibleAccounts = table.Column<string>(type: "TEXT", nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    PaidAdvances = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Year = table.Column<int>(type: "INTEGER", nullable: false),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IncomeTaxReturns", x => x.Id);
                });

            // Unique over the pair: a second row for the same CompanyId and Year fails on insert,
            // while the same company in another year is accepted.
            migrationBuilder.CreateIndex(
                name: "IX_IncomeTaxReturns_CompanyId_Year",
                table: "IncomeTaxReturns",
                columns: new[] { "CompanyId", "Year" },
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its unique index, so the index needs no separate
            // drop.
            migrationBuilder.DropTable(
                name: "IncomeTaxReturns");
        }
    }
}
