/*
 * Adds nullable columns to JournalEntries for recording who created an entry and how it was
 * cancelled or corrected, plus a self-referencing foreign key from an entry to another entry in
 * the same table. Up adds the six columns first, then an index and the key on CancelledByEntryId.
 * Down undoes these steps in reverse order.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <summary>
    /// AX-18 — Řetěz oprav účetních zápisů.
    ///
    /// Do tabulky účetních zápisů přidává pole pro stopu oprav:
    /// - CancelledByEntryId — odkaz ze stornovaného zápisu na zápis, který
    ///   ho stornuje, spolu s důvodem CancelReason.
    /// - CorrectedAt, CorrectedBy a CorrectionReason — kdy, kdo a proč zápis
    ///   opravil.
    /// - CreatedBy — uživatel, který zápis vytvořil.
    ///
    /// Všechna pole jsou nová a nejsou NOT NULL — stávající řádky zůstanou
    /// platné.
    /// </summary>
    [DbContext(typeof(AppDbContext))]
    [Migration("20261020095000_JournalEntryCorrectionTrail")]
    public class JournalEntryCorrectionTrail : Migration
    {
        /// <summary>
        /// Columns must exist before the index and foreign key can refer to them, so the column
        /// additions come first.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<string>(
                name: "CancelReason",
                table: "JournalEntries",
                type: "text",
                nullable: true);

            // Being nullable, existing rows receive null here, which the foreign key accepts
            // without needing a matching entry.
            migrationBuilder.AddColumn<Guid>(
                name: "CancelledByEntryId",
                table: "JournalEntries",
                type: "uuid",
                nullable: true);

            // This Postgres type keeps no offset, so the stored value carries no record of which
            // time zone it was written in.
            migrationBuilder.AddColumn<DateTime>(
                name: "CorrectedAt",
                table: "JournalEntries",
                type: "timestamp without time zone",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CorrectedBy",
                table: "JournalEntries",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CorrectionReason",
                table: "JournalEntries",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "CreatedBy",
                table: "JournalEntries",
                type: "text",
                nullable: true);

            // Postgres does not index the referencing column of a foreign key on its own, so this
            // index serves lookups by CancelledByEntryId. The key below sets no delete action, so
            // EF's default of no action applies: deleting an entry that another row still points
            // to is refused.
            migrationBuilder.CreateIndex(
                name: "IX_JournalEntries_CancelledByEntryId",
                table: "JournalEntries",
                column: "CancelledByEntryId");

            // Odkaz ze stornovaného zápisu na zápis, který ho stornuje.
            migrationBuilder.AddForeignKey(
                name: "FK_JournalEntries_JournalEntries_CancelledByEntryId",
                table: "JournalEntries",
                column: "CancelledByEntryId",
                principalTable: "JournalEntries",
                principalColumn: "Id");
        }

        /// <summary>
        /// The key is dropped first because it depends on the column and the index. Rolling back
        /// discards any values already stored in these six columns.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_JournalEntries_JournalEntries_CancelledByEntryId",
                table: "JournalEntries");

            migrationBuilder.DropIndex(
                name: "IX_JournalEntries_CancelledByEntryId",
                table: "JournalEntries");

            migrationBuilder.DropColumn(
                name: "CancelReason",
                table: "JournalEntries");

            // This column can only be dropped safely after the key and index above have been
            // removed.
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

            migrationBuilder.DropColumn(
                name: "CreatedBy",
                table: "JournalEntries");
        }
    }
}
