/*
 * Makes journal entry numbers unique within each company and fiscal year by renumbering duplicates
 * in raw SQL, then replacing the plain index on those three columns with a unique one. Down
 * restores only the non-unique index; renumbered entries keep their new numbers.
 */
#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    using Microsoft.EntityFrameworkCore.Migrations;
    using Briremex.Api.Data;

    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(AppDbContext))]
    [global::Microsoft.EntityFrameworkCore.Migrations.Migration("20261020115056_JournalNumberUnique")]
    public partial class JournalNumberUnique : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // sjednocení duplicitních č. zápisů v rámci roku/firmy:
            // každý další duplicitní zápis dostane nové číslo za dosavadním maximem řady
            migrationBuilder.DropIndex(
                name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
                table: "JournalEntries");

            // The first entry of each duplicate group (earliest CreatedAt, then Id) keeps its
            // number. Later ones are numbered in order after the series maximum. Example: numbers
            // 1,2,2,3,3 give mx 3, so the second 2 becomes 4 and the second 3 becomes 5.
            migrationBuilder.Sql("""
CREATE TEMPORARY TABLE "_JournalNumberFix" AS
WITH "d" AS (
    SELECT "Id", "CompanyId", "FiscalYear", "Number", "CreatedAt",
           ROW_NUMBER() OVER (PARTITION BY "CompanyId", "FiscalYear", "Number" ORDER BY "CreatedAt", "Id") AS "rn",
           MAX("Number") OVER (PARTITION BY "CompanyId", "FiscalYear") AS "mx"
    FROM "JournalEntries")
SELECT "Id", "mx" + ROW_NUMBER() OVER (PARTITION BY "CompanyId", "FiscalYear" ORDER BY "Number", "CreatedAt", "Id") AS "NewNumber"
FROM "d" WHERE "rn" > 1
""");
            // Without the WHERE filter, rows absent from the fix table would get NULL from the
            // subquery.
            migrationBuilder.Sql("""
UPDATE "JournalEntries" SET "Number" = (SELECT "f"."NewNumber" FROM "_JournalNumberFix" "f" WHERE "f"."Id" = "JournalEntries"."Id")
WHERE "Id" IN (SELECT "Id" FROM "_JournalNumberFix")
""");
            migrationBuilder.Sql("""DROP TABLE "_JournalNumberFix" """);

            // This can only succeed once no duplicates remain in any company and year.
            migrationBuilder.CreateIndex(
                name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
                table: "JournalEntries",
                columns: ["CompanyId", "FiscalYear", "Number"],
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
                table: "JournalEntries");

            migrationBuilder.CreateIndex(
                name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
                table: "JournalEntries",
                columns: ["CompanyId", "FiscalYear", "Number"]);
        }
    }
}
