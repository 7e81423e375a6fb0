/*
 * Entity Framework Core migration for SQLite that adds a nullable ExternalId column to Partners,
 * creates the IntegrationConnections and IntegrationSyncRuns tables, and indexes Partners by
 * company and external id. Up applies these changes in that order, and Down removes them again.
 * Down drops the index before the column it covers.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations {
    /// <inheritdoc />
    public partial class FakturujIntegration : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Each table is dropped by name on its own, and neither table has foreign keys in this
            // migration, so the order of these two drops does not matter.
            migrationBuilder.DropTable(
                name: "IntegrationConnections");

            migrationBuilder.DropTable(
                name: "IntegrationSyncRuns");

            // The index is removed first because it still refers to ExternalId, and that column is
            // dropped next.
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
            // The column is nullable, so existing Partners rows stay valid without a default
            // value.
            migrationBuilder.AddColumn<string>(
                name: "ExternalId",
                table: "Partners",
                type: "TEXT",
                nullable: true);

            // Guid, DateTime and DateOnly values are stored as SQLite TEXT and bool values as
            // INTEGER. CompanyId is a plain column here, and only Id is declared as a key.
            migrationBuilder.CreateTable(
                name: "IntegrationConnections",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ApiKeyPrefix = table.Column<string>(type: "TEXT", nullable: false),
                    ApiKeyProtected = table.Column<string>(type: "TEXT", nullable: false),
                    AutoPost = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedByUserId = table.Column<Guid>(type: "TEXT", nullable: true),
                    ExternalCompanyId = table.Column<string>(type: "TEXT", nullable: false),
                    ExternalCompanyName = table.Column<string>(type: "TEXT", nullable: false),
                    LastError = table.Column<string>(type: "TEXT", nullable: true),
                    LastStatus = table.Column<string>(type: "TEXT", nullable: true),
                    LastSyncAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Provider = table.Column<string>(type: "TEXT", nullable: false),
                    SyncFrom = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Only the primary key is declared, so nothing at database level stops a
                    // company from having several connection rows.
                    table.PrimaryKey("PK_IntegrationConnections", x => x.Id);
                });

            // The integer counters record per-run totals. FinishedAt and Message are nullable, so
            // a row can exist without a finish time.
            migrationBuilder.CreateTable(
                name: "IntegrationSyncRuns",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Created = table.Column<int>(type: "INTEGER", nullable: false),
                    Errors = table.Column<int>(type: "INTEGER", nullable: false),
                    FinishedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Message = table.Column<string>(type: "TEXT", nullable: true),
                    Ok = table.Column<bool>(type: "INTEGER", nullable: false),
                    Partners = table.Column<int>(type: "INTEGER", nullable: false),
                    Posted = table.Column<int>(type: "INTEGER", nullable: false),
                    Provider = table.Column<string>(type: "TEXT", nullable: false),
                    Skipped = table.Column<int>(type: "INTEGER", nullable: false),
                    StartedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Trigger = table.Column<string>(type: "TEXT", nullable: false),
                    Updated = table.Column<int>(type: "INTEGER", nullable: false),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_IntegrationSyncRuns", x => x.Id);
                });

            // The index is non-unique, so duplicate external ids within one company are allowed.
            // It is created after the column it needs, and with CompanyId first it also serves
            // lookups by CompanyId alone.
            migrationBuilder.CreateIndex(
                name: "IX_Partners_CompanyId_ExternalId",
                table: "Partners",
                columns: new[] { "CompanyId", "ExternalId" });
        }
    }
}
