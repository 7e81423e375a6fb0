/*
 * EF Core schema migration: Up adds a nullable ExternalId column and a composite index to
 * Partners, then creates two standalone tables for integration connections and sync-run records.
 * Down undoes this in roughly reverse order, dropping the tables, then the index, then the column.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations;

/// <inheritdoc />
public partial class FakturujIntegration : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The two new tables have no foreign keys to each other or to other tables here, so the
        // order in which they are dropped does not matter.
        migrationBuilder.DropTable(
            name: "IntegrationConnections");

        migrationBuilder.DropTable(
            name: "IntegrationSyncRuns");

        // The index must go before the column, because SQL Server will not drop a column that an
        // index still references.
        migrationBuilder.DropIndex(
            name: "IX_Partners_CompanyId_ExternalId",
            table: "Partners");

        migrationBuilder.DropColumn(
            name: "ExternalId",
            table: "Partners");
    }

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // This is nvarchar(450) rather than max because SQL Server cannot use an nvarchar(max)
        // column as an index key. 450 characters at 2 bytes each is 900 bytes. Because it is
        // nullable, existing Partners rows simply get NULL.
        migrationBuilder.AddColumn<string>(
            name: "ExternalId",
            table: "Partners",
            type: "nvarchar(450)",
            nullable: true);

        // Only Id is keyed. CompanyId has no index, foreign key or uniqueness rule, so the schema
        // allows several connections per company and provider. Every string column is
        // nvarchar(max), so none of them can be indexed as-is.
        migrationBuilder.CreateTable(
            name: "IntegrationConnections",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                ApiKeyPrefix = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ApiKeyProtected = table.Column<string>(type: "nvarchar(max)", nullable: false),
                AutoPost = table.Column<bool>(type: "bit", nullable: false),
                CreatedByUserId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                ExternalCompanyId = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ExternalCompanyName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                LastError = table.Column<string>(type: "nvarchar(max)", nullable: true),
                LastStatus = table.Column<string>(type: "nvarchar(max)", nullable: true),
                LastSyncAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                Provider = table.Column<string>(type: "nvarchar(max)", nullable: false),
                SyncFrom = table.Column<DateOnly>(type: "date", nullable: false),
                UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_IntegrationConnections", x => x.Id);
            });

        // The counter columns and Ok are non-nullable, so each insert must supply them. FinishedAt
        // and Message are nullable, so a row can be written before those values exist.
        migrationBuilder.CreateTable(
            name: "IntegrationSyncRuns",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                Created = table.Column<int>(type: "int", nullable: false),
                Errors = table.Column<int>(type: "int", nullable: false),
                FinishedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                Message = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Ok = table.Column<bool>(type: "bit", nullable: false),
                Partners = table.Column<int>(type: "int", nullable: false),
                Posted = table.Column<int>(type: "int", nullable: false),
                Provider = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Skipped = table.Column<int>(type: "int", nullable: false),
                StartedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                Trigger = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Updated = table.Column<int>(type: "int", nullable: false),
                CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_IntegrationSyncRuns", x => x.Id);
            });

        // The index is not unique, so rows can share the same CompanyId and ExternalId, including
        // NULL. Because CompanyId leads, it also serves lookups by company alone.
        migrationBuilder.CreateIndex(
            name: "IX_Partners_CompanyId_ExternalId",
            table: "Partners",
            columns: new[] { "CompanyId", "ExternalId" });
    }
}
