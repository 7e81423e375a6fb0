/*
 * EF Core migration for PostgreSQL that adds two standalone tables, a cash journal and per-year
 * statement inputs, and removes them again on rollback. The attributes bind it to AppDbContext,
 * and the timestamp-prefixed ID sets where it runs in the migration sequence.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261128120000_SingleEntryJournalAndStatements")]
    public partial class SingleEntryJournalAndStatements : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // AccountId and AmountEur may be null. numeric(18,4) keeps four decimal places and up
            // to fourteen integer digits, so 12345678901234.5678 fits. AllocationsJson is plain
            // text rather than jsonb, so the database does not check that it is valid JSON.
            migrationBuilder.CreateTable(
                name: "CashJournalRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Source = table.Column<string>(type: "text", nullable: false),
                    SourceId = table.Column<Guid>(type: "uuid", nullable: false),
                    AccountId = table.Column<Guid>(type: "uuid", nullable: true),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    Number = table.Column<string>(type: "text", nullable: false),
                    Description = table.Column<string>(type: "text", nullable: false),
                    AmountEur = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: true),
                    AllocationsJson = table.Column<string>(type: "text", nullable: false),
                    Revision = table.Column<Guid>(type: "uuid", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // Id is the only key; with no unique or foreign-key constraints, duplicate
                    // Source and SourceId pairs are accepted.
                    table.PrimaryKey("PK_CashJournalRecords", x => x.Id);
                });

            // DataJson is also plain text, and nothing here limits a company to one row per Year.
            migrationBuilder.CreateTable(
                name: "SingleEntryStatementInputs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Year = table.Column<int>(type: "integer", nullable: false),
                    DataJson = table.Column<string>(type: "text", nullable: false),
                    Revision = table.Column<Guid>(type: "uuid", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // Like the journal table, this has only a primary key and no index on
                    // CompanyId.
                    table.PrimaryKey("PK_SingleEntryStatementInputs", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back deletes both tables with all their rows.
            migrationBuilder.DropTable(
                name: "CashJournalRecords");

            // Neither table references the other, so the drop order does not matter.
            migrationBuilder.DropTable(
                name: "SingleEntryStatementInputs");
        }
    }
}
