/*
 * Adds the database schema for offline document work: three columns on Documents, four nullable
 * columns on AuditEntries, and two new tables, OfflineLeases and OfflineReceipts, with their
 * indexes. The migration runner calls Up to apply these changes and Down to revert them. Down
 * drops the two tables first and then removes every column that Up added. No foreign keys link the
 * new columns or tables to each other or to existing tables, so the database does not enforce any
 * relationship between them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    public partial class OfflineDocuments : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also drops its indexes, so Down does not need separate DropIndex
            // calls for the three indexes that Up creates.
            migrationBuilder.DropTable(
                name: "OfflineLeases");

            migrationBuilder.DropTable(
                name: "OfflineReceipts");

            // Reverting discards whatever lease links, pending flags and provisional references
            // were stored in these columns, and that data cannot be recovered.
            migrationBuilder.DropColumn(
                name: "OfflineLeaseId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "PendingIssue",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "ProvisionalRef",
                table: "Documents");

            // The four audit columns are dropped with their values. Audit rows written before Up
            // ran held only nulls in them anyway.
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
            // The column is nullable, so existing Documents rows stay valid with null. No foreign
            // key is declared, so the database does not check that a value exists in
            // OfflineLeases.
            migrationBuilder.AddColumn<Guid>(
                name: "OfflineLeaseId",
                table: "Documents",
                type: "uniqueidentifier",
                nullable: true);

            // The column is NOT NULL, so a default is required when it is added. Every existing
            // Documents row receives false.
            migrationBuilder.AddColumn<bool>(
                name: "PendingIssue",
                table: "Documents",
                type: "bit",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<string>(
                name: "ProvisionalRef",
                table: "Documents",
                type: "nvarchar(max)",
                nullable: true);

            // The audit columns are nullable, so existing AuditEntries rows keep null and code
            // reading them must handle a missing value.
            migrationBuilder.AddColumn<Guid>(
                name: "CommandId",
                table: "AuditEntries",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "DeviceSessionId",
                table: "AuditEntries",
                type: "uniqueidentifier",
                nullable: true);

            migrationBuilder.AddColumn<DateTime>(
                name: "OccurredAt",
                table: "AuditEntries",
                type: "datetime2",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "Origin",
                table: "AuditEntries",
                type: "nvarchar(max)",
                nullable: true);

            // Rows carry a surrogate Id as the primary key. LeaseId is a separate value that the
            // index at 148 makes unique.
            migrationBuilder.CreateTable(
                name: "OfflineLeases",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    LeaseId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DeviceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    AcquiredAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ReleasedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastSeq = table.Column<long>(type: "bigint", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // The key is on Id, not LeaseId, so lookups by LeaseId rely on the unique
                    // index rather than the primary key.
                    table.PrimaryKey("PK_OfflineLeases", x => x.Id);
                });

            // RequestHash is capped at nvarchar(64), so writing a longer string fails at the
            // database. Status is stored as a plain int.
            migrationBuilder.CreateTable(
                name: "OfflineReceipts",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    LeaseId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    DeviceId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Seq = table.Column<long>(type: "bigint", nullable: false),
                    ClientAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ReceivedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    EffectiveDate = table.Column<DateTime>(type: "datetime2", nullable: true),
                    Path = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    RequestHash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    Status = table.Column<int>(type: "int", nullable: false),
                    Response = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Location = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    DiscardedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OfflineReceipts", x => x.Id);
                });

            // CompanyId comes first in this index, so it serves queries that filter by company and
            // then compare ExpiresAt. A filter on ExpiresAt alone cannot seek into it.
            migrationBuilder.CreateIndex(
                name: "IX_OfflineLeases_CompanyId_ExpiresAt",
                table: "OfflineLeases",
                columns: new[] { "CompanyId", "ExpiresAt" });

            // Inserting a second lease row with an existing LeaseId fails with a unique-key
            // violation.
            migrationBuilder.CreateIndex(
                name: "IX_OfflineLeases_LeaseId",
                table: "OfflineLeases",
                column: "LeaseId",
                unique: true);

            // The triple must be unique. For example, company C and lease L can hold only one
            // receipt with Seq 5, and a second such insert is rejected. Seq 5 under another lease,
            // or under another company, is still allowed.
            migrationBuilder.CreateIndex(
                name: "IX_OfflineReceipts_CompanyId_LeaseId_Seq",
                table: "OfflineReceipts",
                columns: new[] { "CompanyId", "LeaseId", "Seq" },
                unique: true);
        }
    }
}
