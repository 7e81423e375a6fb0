/*
 * Schema migration for PostgreSQL that adds a nullable ExternalId column to Partners with an index
 * over CompanyId and ExternalId, and creates two new tables, IntegrationConnections and
 * IntegrationSyncRuns, each keyed by a uuid Id and carrying a CompanyId. Up applies these changes
 * and Down removes them, dropping the index before the column it covers.
 */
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
            // Dropping both tables discards every stored connection and sync run row, so reverting
            // this migration loses that data rather than moving it.
            migrationBuilder.DropTable(
                name: "IntegrationConnections");

            migrationBuilder.DropTable(
                name: "IntegrationSyncRuns");

            // The index must go before its column: PostgreSQL removes an index along with a column
            // it covers, so dropping the column first would leave this DropIndex with nothing to
            // drop and fail.
            migrationBuilder.DropIndex(
                name: "IX_Partners_CompanyId_ExternalId",
                table: "Partners");

            // Any ExternalId values held on Partners rows are lost here.
            migrationBuilder.DropColumn(
                name: "ExternalId",
                table: "Partners");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable with no default, so Partners rows that already exist receive NULL and the
            // column can be added without backfilling values.
            migrationBuilder.AddColumn<string>(
                name: "ExternalId",
                table: "Partners",
                type: "text",
                nullable: true);

            // CompanyId is a plain uuid column, and the only constraint this table gets is its
            // primary key.
            migrationBuilder.CreateTable(
                name: "IntegrationConnections",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ApiKeyPrefix = table.Column<string>(type: "text", nullable: false),
                    ApiKeyProtected = table.Column<string>(type: "text", nullable: false),
                    AutoPost = table.Column<bool>(type: "boolean", nullable: false),
                    CreatedByUserId = table.Column<Guid>(type: "uuid", nullable: true),
                    ExternalCompanyId = table.Column<string>(type: "text", nullable: false),
                    ExternalCompanyName = table.Column<string>(type: "text", nullable: false),
                    LastError = table.Column<string>(type: "text", nullable: true),
                    LastStatus = table.Column<string>(type: "text", nullable: true),
                    LastSyncAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Provider = table.Column<string>(type: "text", nullable: false),
                    SyncFrom = table.Column<DateOnly>(type: "date", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key is the only key here; nothing prevents two rows sharing the
                    // same CompanyId and Provider.
                    table.PrimaryKey("PK_IntegrationConnections", x => x.Id);
                });

            // The integer counters are non-nullable, so each inserted row must supply all of them,
            // while FinishedAt and Message may stay NULL on a row.
            migrationBuilder.CreateTable(
                name: "IntegrationSyncRuns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Created = table.Column<int>(type: "integer", nullable: false),
                    Errors = table.Column<int>(type: "integer", nullable: false),
                    FinishedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    Message = table.Column<string>(type: "text", nullable: true),
                    Ok = table.Column<bool>(type: "boolean", nullable: false),
                    Partners = table.Column<int>(type: "integer", nullable: false),
                    Posted = table.Column<int>(type: "integer", nullable: false),
                    Provider = table.Column<string>(type: "text", nullable: false),
                    Skipped = table.Column<int>(type: "integer", nullable: false),
                    StartedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Trigger = table.Column<string>(type: "text", nullable: false),
                    Updated = table.Column<int>(type: "integer", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IntegrationSyncRuns", x => x.Id);
                });

            // This index is created only after ExternalId exists, because it covers that column.
            // It is not unique, so several Partners in one company can share an ExternalId,
            // including NULL.
            migrationBuilder.CreateIndex(
                name: "IX_Partners_CompanyId_ExternalId",
                table: "Partners",
                columns: new[] { "CompanyId", "ExternalId" });
        }
    }
}
