/*
 * Adds the SQLite schema for offline document work. Up adds three columns to Documents and four to
 * AuditEntries, then creates the OfflineLeases and OfflineReceipts tables with their indexes. Down
 * removes the same tables and columns, dropping the two tables before the columns. Neither method
 * reads or moves existing data, so reverting discards whatever was stored in the removed tables
 * and columns.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class OfflineDocuments : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the two tables deletes every lease and receipt row. This migration declares
            // no foreign key between them and the columns dropped below, so their order of removal
            // is free.
            migrationBuilder.DropTable(
                name: "OfflineLeases");

            migrationBuilder.DropTable(
                name: "OfflineReceipts");

            // Every document loses its value in this column and the next two. Reapplying Up
            // afterwards leaves OfflineLeaseId and ProvisionalRef null and PendingIssue false.
            migrationBuilder.DropColumn(
                name: "OfflineLeaseId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "PendingIssue",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "ProvisionalRef",
                table: "Documents");

            // The four AuditEntries columns are removed the same way, and their values are
            // discarded for every audit row.
            migrationBuilder.DropColumn(
                name: "CommandId",
                table: "AuditEntries");

            migrationBuilder.DropColumn(
                name: "DeviceSessionId",
                table: "AuditEntries");

            migrationBuilder.DropColumn(
                name: "OccurredAt",
                table: "AuditEntries");

            migrationBuilder.DropColumn(
                name: "Origin",
                table: "AuditEntries");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The SQLite provider stores Guid values as TEXT. The column is nullable, so existing
            // documents get NULL. No foreign key or index is declared on it, so the database does
            // not check that a value matches an OfflineLeases row.
            migrationBuilder.AddColumn<Guid>(
                name: "OfflineLeaseId",
                table: "Documents",
                type: "TEXT",
                nullable: true);

            // Adding a NOT NULL column to a table that may already hold rows needs a default.
            // Every existing document therefore gets false, stored as 0 in the INTEGER column.
            migrationBuilder.AddColumn<bool>(
                name: "PendingIssue",
                table: "Documents",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "ProvisionalRef",
                table: "Documents",
                type: "TEXT",
                nullable: true);

            // All four audit columns are nullable, so audit rows written before this migration
            // hold NULL in each. OccurredAt is a DateTime stored as TEXT.
            migrationBuilder.AddColumn<Guid>(
                name: "CommandId",
                table: "AuditEntries",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "DeviceSessionId",
                table: "AuditEntries",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "OccurredAt",
                table: "AuditEntries",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Origin",
                table: "AuditEntries",
                type: "TEXT",
                nullable: true);

            // Id is the primary key, while LeaseId is kept unique by a separate index below. The
            // two identifiers can therefore differ on the same row. LastSeq is a long stored as a
            // SQLite INTEGER.
            migrationBuilder.CreateTable(
                name: "OfflineLeases",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    LeaseId = table.Column<Guid>(type: "TEXT", nullable: false),
                    DeviceId = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    AcquiredAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ReleasedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastSeq = table.Column<long>(type: "INTEGER", nullable: false),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OfflineLeases", x => x.Id);
                });

            // LeaseId, DeviceId and UserId are plain columns with no declared foreign keys.
            // RequestHash carries a 64-character maxLength, but the column type is plain TEXT.
            migrationBuilder.CreateTable(
                name: "OfflineReceipts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    LeaseId = table.Column<Guid>(type: "TEXT", nullable: false),
                    DeviceId = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Seq = table.Column<long>(type: "INTEGER", nullable: false),
                    ClientAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ReceivedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    EffectiveDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Path = table.Column<string>(type: "TEXT", nullable: false),
                    RequestHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    Response = table.Column<string>(type: "TEXT", nullable: true),
                    Location = table.Column<string>(type: "TEXT", nullable: true),
                    DiscardedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OfflineReceipts", x => x.Id);
                });

            // The index is ordered by CompanyId and then ExpiresAt. A query for one company's
            // leases over a range of expiry times can use it.
            migrationBuilder.CreateIndex(
                name: "IX_OfflineLeases_CompanyId_ExpiresAt",
                table: "OfflineLeases",
                columns: new[] { "CompanyId", "ExpiresAt" });

            // A second lease row with the same LeaseId is rejected even when its Id differs.
            migrationBuilder.CreateIndex(
                name: "IX_OfflineLeases_LeaseId",
                table: "OfflineLeases",
                column: "LeaseId",
                unique: true);

            // The uniqueness covers the whole triple. Two receipts for company C, lease L and Seq
            // 7 cannot both be inserted, but Seq 7 under another lease or another company is
            // allowed.
            migrationBuilder.CreateIndex(
                name: "IX_OfflineReceipts_CompanyId_LeaseId_Seq",
                table: "OfflineReceipts",
                columns: new[] { "CompanyId", "LeaseId", "Seq" },
                unique: true);
        }
    }
}
