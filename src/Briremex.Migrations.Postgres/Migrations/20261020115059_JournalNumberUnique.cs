/*
 * Makes journal entry numbers unique within each company and fiscal year. Up drops the existing
 * index, assigns fresh numbers to duplicates through a temporary table, then recreates the index
 * as unique. Down only swaps the unique index back for a non-unique one, so renumbered entries
 * keep their new numbers.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#pragma warning disable CA1814 // prefer jagged arrays — generated EF Core migration code

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261020115059_JournalNumberUnique")]
    public partial class JournalNumberUnique : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The index is recreated below under the same name, so it has to be removed first.
            migrationBuilder.DropIndex(
                name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
                table: "JournalEntries");

            // Renumber every duplicate after the year's maximum so the unique index below can be
            // created; the earliest entry of each number keeps it untouched.
            migrationBuilder.Sql(
                """
                CREATE TEMPORARY TABLE "_JournalNumberFix" AS
                WITH "d" AS (
                    SELECT "Id", "CompanyId", "FiscalYear", "Number", "CreatedAt",
                           ROW_NUMBER() OVER (PARTITION BY "CompanyId", "FiscalYear", "Number" ORDER BY "CreatedAt", "Id") AS "rn",
                           MAX("Number") OVER (PARTITION BY "CompanyId", "FiscalYear") AS "mx"
                    FROM "JournalEntries")
                SELECT "Id", "mx" + ROW_NUMBER() OVER (PARTITION BY "CompanyId", "FiscalYear" ORDER BY "Number", "CreatedAt", "Id") AS "NewNumber"
                FROM "d" WHERE "rn" > 1
                """);
            // Example for one company and year with numbers 1, 2, 2, 3, 3: the maximum is 3, and
            // the later 2 and the later 3 (ordered by Number) become 4 and 5. Rows not listed in
            // the temporary table are left unchanged.
            migrationBuilder.Sql(
                """
                UPDATE "JournalEntries" SET "Number" = (SELECT "f"."NewNumber" FROM "_JournalNumberFix" "f" WHERE "f"."Id" = "JournalEntries"."Id")
                WHERE "Id" IN (SELECT "Id" FROM "_JournalNumberFix")
                """);
            // Drops the temporary table explicitly so it does not stay in the session after the
            // migration.
            migrationBuilder.Sql("DROP TABLE \"_JournalNumberFix\" ");

            // From here on, inserting a second entry with the same company, fiscal year and number
            // fails.
            migrationBuilder.CreateIndex(
                name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
                table: "JournalEntries",
                columns: ["CompanyId", "FiscalYear", "Number"],
                unique: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only the unique constraint is reversed.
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
