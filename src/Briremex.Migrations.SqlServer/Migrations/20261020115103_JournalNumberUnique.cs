using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.SqlServer.Migrations;

/// <summary>
/// Uniqueness on (CompanyId, FiscalYear, Number) was decorative (IsUnique(false)), so the same number could be minted
/// twice. Backfill collisions onto the end of each fiscal-year sequence (numbers only move up, never collide with an
/// already valid number), then seal the index. If real double postings exist they relocate to the end of the year's
/// sequence; a reviewer can re-number from there.
/// </summary>
[DbContext(typeof(AppDbContext))]
[Migration("20261020115103_JournalNumberUnique")]
public partial class JournalNumberUnique : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropIndex(
            name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
            table: "JournalEntries");

        // Every row but the first posted on each (CompanyId, FiscalYear, Number) gets a number strictly above the year's
        // current maximum; ROW_NUMBER over (CreatedAt, Id) keeps the assignment deterministic.
        migrationBuilder.Sql(@"WITH d AS (
    SELECT [Id], [CompanyId], [FiscalYear], [Number], [CreatedAt],
           ROW_NUMBER() OVER (PARTITION BY [CompanyId], [FiscalYear], [Number] ORDER BY [CreatedAt], [Id]) AS rn,
           MAX([Number]) OVER (PARTITION BY [CompanyId], [FiscalYear]) AS mx
    FROM [JournalEntries])
SELECT [Id], mx + ROW_NUMBER() OVER (PARTITION BY [CompanyId], [FiscalYear] ORDER BY [Number], [CreatedAt], [Id]) AS NewNumber
INTO #JournalNumberFix
FROM d WHERE rn > 1", suppressTransaction: false);

        // The new numbers are computed into the temp table first, so every max reflects the
        // numbers before any row moves. Example: numbers 1, 2, 2, 3, 3 give a max of 3, and the
        // second 2 and second 3 become 4 and 5.
        migrationBuilder.Sql(@"UPDATE j SET j.[Number] = f.NewNumber
FROM [JournalEntries] j INNER JOIN #JournalNumberFix f ON f.[Id] = j.[Id]", suppressTransaction: false);

        migrationBuilder.Sql("DROP TABLE #JournalNumberFix", suppressTransaction: false);

        // Creating the unique index fails if any duplicate remains, which stops the migration.
        migrationBuilder.CreateIndex(
            name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
            table: "JournalEntries",
            columns: ["CompanyId", "FiscalYear", "Number"],
            unique: true);
    }

    /// <summary>
    /// Down only restores the non-unique index; renumbered entries keep their new numbers.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropIndex(
            name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
            table: "JournalEntries");

        migrationBuilder.CreateIndex(
            name: "IX_JournalEntries_CompanyId_FiscalYear_Number",
            table: "JournalEntries",
            columns: ["CompanyId", "FiscalYear", "Number"],
            unique: false);
    }
}
