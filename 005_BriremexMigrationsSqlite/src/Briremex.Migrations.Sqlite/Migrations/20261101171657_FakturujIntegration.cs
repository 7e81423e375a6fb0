using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations {
    /// <inheritdoc />
    public partial class FakturujIntegration : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "IntegrationConnections");

            migrationBuilder.DropTable(
                name: "IntegrationSyncRuns");

            migrationBuilder.DropIndex(
                name: "IX_Partners_CompanyId_ExternalId",
                table: "Partners");

            migrationBuilder.DropColumn(
                name: "ExternalId",
                table: "Partners");
        }
    }
}
