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
