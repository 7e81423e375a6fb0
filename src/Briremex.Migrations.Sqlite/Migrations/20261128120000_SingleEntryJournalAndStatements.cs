/*
 * Entity Framework Core migration for SQLite that adds two independent tables in Up and removes
 * them in Down. Guid, DateOnly and decimal columns are all stored as TEXT, as SQLite has no native
 * types for them. Neither table references the other, so the tables are created and dropped
 * without ordering constraints.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Sqlite.Migrations;

[DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261128120000_SingleEntryJournalAndStatements")]
public partial class SingleEntryJournalAndStatements : Migration
{

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Only AccountId and AmountEur may be null; every other column is required. AmountEur
        // keeps its declared precision 18 and scale 4 as model metadata, though the value itself
        // is stored as TEXT.
        migrationBuilder.CreateTable(
            name: "CashJournalRecords",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Source = table.Column<string>(type: "TEXT", nullable: false),
                SourceId = table.Column<Guid>(type: "TEXT", nullable: false),
                AccountId = table.Column<Guid>(type: "TEXT", nullable: true),
                Date = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Number = table.Column<string>(type: "TEXT", nullable: false),
                Description = table.Column<string>(type: "TEXT", nullable: false),
                AmountEur = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: true),
                AllocationsJson = table.Column<string>(type: "TEXT", nullable: false),
                Revision = table.Column<Guid>(type: "TEXT", nullable: false),
                CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                // Id is the only key declared, so repeated Source and SourceId pairs or CompanyId
                // values are not rejected by the database.
                table.PrimaryKey("PK_CashJournalRecords", x => x.Id);
            });

        // Year is the sole INTEGER column; the per-year data is kept as one JSON string in
        // DataJson.
        migrationBuilder.CreateTable(
            name: "SingleEntryStatementInputs",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Year = table.Column<int>(type: "INTEGER", nullable: false),
                DataJson = table.Column<string>(type: "TEXT", nullable: false),
                Revision = table.Column<Guid>(type: "TEXT", nullable: false),
                CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                // No uniqueness is declared on CompanyId and Year, so several rows for the same
                // year can coexist.
                table.PrimaryKey("PK_SingleEntryStatementInputs", x => x.Id);
            });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping a table discards all of its rows, so rolling back this migration loses the
        // stored journal and statement data.
        migrationBuilder.DropTable(
            name: "CashJournalRecords");

        migrationBuilder.DropTable(
            name: "SingleEntryStatementInputs");
    }
}
