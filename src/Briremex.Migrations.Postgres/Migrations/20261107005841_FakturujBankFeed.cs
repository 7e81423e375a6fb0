/*
 * Entity Framework Core migration for PostgreSQL that applies to the AppDbContext model and is
 * ordered among migrations by the ID in its Migration attribute. Up adds five integer counter
 * columns to IntegrationSyncRuns and two optional text columns to BankLines, then puts a filtered
 * unique index over BankLines. Down removes the index first and then every added column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261107005841_FakturujBankFeed")]
    public partial class FakturujBankFeed : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each counter is NOT NULL, so defaultValue 0 is what fills existing sync-run rows; a
            // run stored before this migration reads 0 for all five.
            migrationBuilder.AddColumn<int>(
                name: "BankLines",
                table: "IntegrationSyncRuns",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BankMatched",
                table: "IntegrationSyncRuns",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BankPosted",
                table: "IntegrationSyncRuns",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BankStatements",
                table: "IntegrationSyncRuns",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BankUnmatched",
                table: "IntegrationSyncRuns",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Nullable with no default, so every existing bank line gets NULL here and stays
            // outside the unique index created below.
            migrationBuilder.AddColumn<string>(
                name: "ExternalId",
                table: "BankLines",
                type: "character varying(64)",
                maxLength: 64,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "MatchedBy",
                table: "BankLines",
                type: "character varying(32)",
                maxLength: 32,
                nullable: true);

            // The filter uses PostgreSQL quoted-identifier syntax. Two lines of one statement both
            // with ExternalId "A" conflict, while the same value on different statements, or any
            // number of NULLs, is accepted.
            migrationBuilder.CreateIndex(
                name: "IX_BankLines_BankStatementId_ExternalId",
                table: "BankLines",
                columns: new[] { "BankStatementId", "ExternalId" },
                unique: true,
                filter: "\"ExternalId\" IS NOT NULL");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped before ExternalId because PostgreSQL drops an index together with a column
            // it covers, and a later DropIndex by name would then fail.
            migrationBuilder.DropIndex(
                name: "IX_BankLines_BankStatementId_ExternalId",
                table: "BankLines");

            // Any counts stored in these columns are lost when Down runs.
            migrationBuilder.DropColumn(
                name: "BankLines",
                table: "IntegrationSyncRuns");

            migrationBuilder.DropColumn(
                name: "BankMatched",
                table: "IntegrationSyncRuns");

            migrationBuilder.DropColumn(
                name: "BankPosted",
                table: "IntegrationSyncRuns");

            migrationBuilder.DropColumn(
                name: "BankStatements",
                table: "IntegrationSyncRuns");

            migrationBuilder.DropColumn(
                name: "BankUnmatched",
                table: "IntegrationSyncRuns");

            migrationBuilder.DropColumn(
                name: "ExternalId",
                table: "BankLines");

            migrationBuilder.DropColumn(
                name: "MatchedBy",
                table: "BankLines");
        }
    }
}
