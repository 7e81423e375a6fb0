/*
 * Adds six nullable columns to JournalEntries for recording who created, corrected or cancelled an
 * entry and why, plus an index and a self-referencing foreign key so that one entry can point at
 * another row in the same table. Up adds the columns first, then the index, then the key. Down
 * reverses this, removing the key and index before the CancelledByEntryId column they depend on.
 * Because every added column is nullable, existing rows need no default and hold null in each.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261020095004_JournalEntryCorrectionTrail")]
    public partial class JournalEntryCorrectionTrail : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "CancelReason",
                table: "JournalEntries",
                type: "nvarchar(max)",
                nullable: true);

            // Holds the Id of another JournalEntries row; null means no link, and a non-null value
            // must match an existing Id once the key below is added.
            migrationBuilder.AddColumn<Guid>(
                name: "CancelledByEntryId",
                table: "JournalEntries",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "CorrectedAt",
                table: "JournalEntries",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CorrectedBy",
                table: "JournalEntries",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CorrectionReason",
                table: "JournalEntries",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CreatedBy",
                table: "JournalEntries",
                type: "nvarchar(max)",
                nullable: true);

            // Indexes the referencing column so that rows pointing at a given entry can be found
            // without a table scan.
            migrationBuilder.CreateIndex(
                name: "IX_JournalEntries_CancelledByEntryId",
                table: "JournalEntries",
                column: "CancelledByEntryId");

            // No onDelete argument is passed, so the default NoAction applies, and SQL Server
            // refuses to delete an entry that another row still references.
            migrationBuilder.AddForeignKey(
                name: "FK_JournalEntries_JournalEntries_CancelledByEntryId",
                table: "JournalEntries",
                column: "CancelledByEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint has to go before CancelledByEntryId is dropped, because SQL Server
            // will not drop a column that a foreign key uses.
            migrationBuilder.DropForeignKey(
                name: "FK_JournalEntries_JournalEntries_CancelledByEntryId",
                table: "JournalEntries");

            // Dropped for the same reason as the key: an index on the column would block its
            // removal.
            migrationBuilder.DropIndex(
                name: "IX_JournalEntries_CancelledByEntryId",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "CancelReason",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "CancelledByEntryId",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "CorrectedAt",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "CorrectedBy",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "CorrectionReason",
                table: "JournalEntries");

            // Rolling back discards whatever values these columns held.
            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "JournalEntries");
        }
    }
}
