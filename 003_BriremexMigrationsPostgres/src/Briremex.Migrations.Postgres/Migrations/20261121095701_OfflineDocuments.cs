#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning restore CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    public partial class OfflineDocuments : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "OfflineLeases");

            migrationBuilder.DropTable(
                name: "OfflineReceipts");

            migrationBuilder.DropColumn(
                name: "OfflineLeaseId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "PendingIssue",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "ProvisionalRef",
                table: "Documents");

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
    }
}
