/*
 * Adds five integer counter columns to IntegrationSyncRuns and two nullable text columns to
 * BankLines, then adds a filtered unique index on BankLines over BankStatementId and ExternalId.
 * Down reverses this, dropping the index before the columns it covers.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261107001909_FakturujBankFeed")]
    public partial class FakturujBankFeed : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each counter is NOT NULL with a default of 0, so SQL Server fills 0 into rows that
            // already exist. A NOT NULL column added without a default fails on a table that has
            // rows.
            migrationBuilder.AddColumn<int>(
                name: "BankLines",
                table: "IntegrationSyncRuns",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BankMatched",
                table: "IntegrationSyncRuns",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BankPosted",
                table: "IntegrationSyncRuns",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BankStatements",
                table: "IntegrationSyncRuns",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "BankUnmatched",
                table: "IntegrationSyncRuns",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Nullable with no default, so existing bank lines keep NULL here and need no
            // backfill; values longer than 64 characters are rejected by the column type.
            migrationBuilder.AddColumn<string>(
                name: "ExternalId",
                table: "BankLines",
                type: "nvarchar(64)",
                maxLength: 64,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "MatchedBy",
                table: "BankLines",
                type: "nvarchar(32)",
                maxLength: 32,
                nullable: true);

            // The filter leaves rows with NULL ExternalId out of the index. For example, two lines
            // on statement 7 with ExternalId "A" conflict, but any number of lines on statement 7
            // with NULL do not.
            migrationBuilder.CreateIndex(
                name: "IX_BankLines_BankStatementId_ExternalId",
                table: "BankLines",
                columns: new[] { "BankStatementId", "ExternalId" },
                unique: true,
                filter: "[ExternalId] IS NOT NULL");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes first because SQL Server refuses to drop a column that an index still
            // references.
            migrationBuilder.DropIndex(
                name: "IX_BankLines_BankStatementId_ExternalId",
                table: "BankLines");

            // Dropping these columns discards every stored count, and running Up again brings them
            // back as 0.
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
