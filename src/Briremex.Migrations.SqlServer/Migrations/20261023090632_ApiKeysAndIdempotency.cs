/*
 * Creates two tables, ApiKeys and IdempotencyRecords, and then their indexes once both tables
 * exist. The only foreign key links ApiKeys to an existing Users table. Down removes both tables,
 * which also removes their indexes and that foreign key.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.SqlServer.Migrations
{
    public partial class ApiKeysAndIdempotency : Migration
    {
        /// <summary>
        /// Neither new table references the other, so the two tables can be dropped in either
        /// order.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "ApiKeys");
            migrationBuilder.DropTable(name: "IdempotencyRecords");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CreatedByUserId must stay nullable for the SetNull delete rule below to work.
            // ExpiresAt, LastUsedAt and RevokedAt are optional, while CreatedAt is required.
            migrationBuilder.CreateTable(
                name: "ApiKeys",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(80)", maxLength: 80, nullable: false),
                    Prefix = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false),
                    KeyHash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    Scope = table.Column<int>(type: "int", nullable: false),
                    CreatedByUserId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastUsedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    RevokedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ApiKeys", x => x.Id);
                    // Deleting a user keeps that user's keys and sets their CreatedByUserId to
                    // null. This requires the Users table with an Id column to exist before this
                    // migration runs.
                    table.ForeignKey(
                        name: "FK_ApiKeys_Users_CreatedByUserId",
                        column: x => x.CreatedByUserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // This table has no foreign keys. ExpiresAt is required here, unlike on ApiKeys, and
            // ResponseBody is nvarchar(max).
            migrationBuilder.CreateTable(
                name: "IdempotencyRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Key = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    Fingerprint = table.Column<string>(type: "nvarchar(200)", maxLength: 200, nullable: false),
                    RequestHash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    StatusCode = table.Column<int>(type: "int", nullable: false),
                    Location = table.Column<string>(type: "nvarchar(400)", maxLength: 400, nullable: true),
                    ResponseBody = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ExpiresAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // The Guid Id is the row identity, and the composite unique index below keeps
                    // Key values distinct.
                    table.PrimaryKey("PK_IdempotencyRecords", x => x.Id);
                });

            // This index is not unique, so a company can own any number of keys.
            migrationBuilder.CreateIndex(
                name: "IX_ApiKeys_CompanyId",
                table: "ApiKeys",
                column: "CompanyId");

            migrationBuilder.CreateIndex(
                name: "IX_ApiKeys_CreatedByUserId",
                table: "ApiKeys",
                column: "CreatedByUserId");

            // The index is unique across all companies, so an insert that repeats an existing
            // KeyHash fails.
            migrationBuilder.CreateIndex(
                name: "IX_ApiKeys_KeyHash",
                table: "ApiKeys",
                column: "KeyHash",
                unique: true);

            // Uniqueness is per company: the same Key may exist once in each of two companies, but
            // a second row with the same Key in the same company is rejected. Because CompanyId
            // comes first, the index also serves lookups by company alone.
            migrationBuilder.CreateIndex(
                name: "IX_IdempotencyRecords_CompanyId_Key",
                table: "IdempotencyRecords",
                columns: new[] { "CompanyId", "Key" },
                unique: true);
        }
    }
}
