using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Briremex.Api.Data;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261101171659_FakturujIntegration")]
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
