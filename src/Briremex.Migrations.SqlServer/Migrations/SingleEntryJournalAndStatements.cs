/*
 * Adds two tables to the SQL Server schema when applied, and Down removes both again. One table
 * holds cash journal records and the other holds statement input data per year. Each table is
 * keyed by a Guid and carries a CompanyId and a Revision Guid. Neither table references the other,
 * so they can be created or dropped in either order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261128120000_SingleEntryJournalAndStatements")]
public partial class SingleEntryJournalAndStatements : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Allocations are stored as JSON text in a single column rather than as child rows.
        // AccountId and AmountEur are the only nullable columns, so a record may have no account
        // or no amount.
        migrationBuilder.CreateTable(
            name: "CashJournalRecords",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                Source = table.Column<string>(type: "nvarchar(max)", nullable: false),
                SourceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                AccountId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                Date = table.Column<DateOnly>(type: "date", nullable: false),
                Number = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Description = table.Column<string>(type: "nvarchar(max)", nullable: false),
                AmountEur = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: true),
                AllocationsJson = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Revision = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                // Only the primary key is defined: no foreign keys or indexes are created on
                // CompanyId, SourceId or AccountId.
                table.PrimaryKey("PK_CashJournalRecords", x => x.Id);
            });

        // All statement data for a year sits in the DataJson text column. No unique constraint
        // covers CompanyId and Year, so the database accepts several rows for the same company and
        // year.
        migrationBuilder.CreateTable(
            name: "SingleEntryStatementInputs",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                Year = table.Column<int>(type: "int", nullable: false),
                DataJson = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Revision = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_SingleEntryStatementInputs", x => x.Id);
            });
    }

    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the tables also deletes every stored row; the migration copies nothing out
        // first.
        migrationBuilder.DropTable(
            name: "CashJournalRecords");

        migrationBuilder.DropTable(
            name: "SingleEntryStatementInputs");
    }
}
