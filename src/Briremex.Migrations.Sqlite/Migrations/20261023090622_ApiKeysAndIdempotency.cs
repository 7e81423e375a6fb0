/*
 * Adds two SQLite tables through EF Core: ApiKeys, holding a hashed key per company with an
 * optional link to the user who created it, and IdempotencyRecords, holding a stored status code,
 * location and response body per company and key. Up creates both tables first and then their
 * indexes. Down drops both tables, which in SQLite also removes their indexes.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

/// <inheritdoc />
[DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261023090622_ApiKeysAndIdempotency")]
public partial class ApiKeysAndIdempotency : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping a table in SQLite also drops its indexes and its foreign key to Users, so no
        // separate DropIndex or DropForeignKey calls are needed.
        migrationBuilder.DropTable(name: "ApiKeys");

        migrationBuilder.DropTable(name: "IdempotencyRecords");
    }

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Guid and DateTime values are stored as TEXT because SQLite has no native column types
        // for them.
        migrationBuilder.CreateTable(
            name: "ApiKeys",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                Prefix = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                KeyHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                Scope = table.Column<int>(type: "INTEGER", nullable: false),
                CreatedByUserId = table.Column<Guid>(type: "TEXT", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                LastUsedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                RevokedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_ApiKeys", x => x.Id);
                // Deleting a user keeps their keys and sets CreatedByUserId to null, which is why
                // that column is nullable.
                table.ForeignKey(
                    name: "FK_ApiKeys_Users_CreatedByUserId",
                    column: x => x.CreatedByUserId,
                    principalTable: "Users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
            });

        // Unlike ApiKeys, this table has no foreign keys, so its rows are not changed when other
        // rows are deleted.
        migrationBuilder.CreateTable(
            name: "IdempotencyRecords",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Key = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                Fingerprint = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                RequestHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                StatusCode = table.Column<int>(type: "INTEGER", nullable: false),
                Location = table.Column<string>(type: "TEXT", maxLength: 400, nullable: true),
                ResponseBody = table.Column<string>(type: "TEXT", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_IdempotencyRecords", x => x.Id);
            });

        // This index is not unique, so a company may hold any number of keys.
        migrationBuilder.CreateIndex(
            name: "IX_ApiKeys_CompanyId",
            table: "ApiKeys",
            column: "CompanyId");

        // Indexes the foreign key column, so the set-null update on user deletion can find
        // matching rows.
        migrationBuilder.CreateIndex(
            name: "IX_ApiKeys_CreatedByUserId",
            table: "ApiKeys",
            column: "CreatedByUserId");

        // Unique, so a hash matches at most one key, and inserting a second row with the same hash
        // fails.
        migrationBuilder.CreateIndex(
            name: "IX_ApiKeys_KeyHash",
            table: "ApiKeys",
            column: "KeyHash",
            unique: true);

        // Uniqueness covers the pair, so one Key may appear once per company, but a second insert
        // of that Key for the same company fails.
        migrationBuilder.CreateIndex(
            name: "IX_IdempotencyRecords_CompanyId_Key",
            table: "IdempotencyRecords",
            columns: new[] { "CompanyId", "Key" },
            unique: true);
    }
}
