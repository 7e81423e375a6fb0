/*
 * Creates and removes the DeviceSessions table through Entity Framework Core's migration API, with
 * one row per device session tied to a user. Up builds the table first, including its primary key
 * and the foreign key to Users, and then adds three indexes that depend on those columns. Down
 * undoes all of this with a single table drop.
 */
using Briremex.Api.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations {
    /// <inheritdoc />
    public partial class DeviceSessions : Migration {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder) {
            // Dropping the table also drops its indexes and foreign key, so Down needs no separate
            // steps for them, and every stored session row is lost.
            migrationBuilder.DropTable(
                name: "DeviceSessions");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each string column's maxLength matches its nvarchar size, so a Name holds at most 80
            // characters and LastSeenCountry at most 2. The three bit flags are non-nullable and
            // have no default in this migration, so every insert must supply them.
            migrationBuilder.CreateTable(
                name: "DeviceSessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    UserId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Name = table.Column<string>(type: "nvarchar(80)", maxLength: 80, nullable: false),
                    Platform = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false),
                    ShellVersion = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: true),
                    Prefix = table.Column<string>(type: "nvarchar(16)", maxLength: 16, nullable: false),
                    TokenHash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: false),
                    PreviousTokenHash = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    PreviousValidUntil = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    LastSeenAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastSequenceAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastSeenIp = table.Column<string>(type: "nvarchar(64)", maxLength: 64, nullable: true),
                    LastSeenCountry = table.Column<string>(type: "nvarchar(2)", maxLength: 2, nullable: true),
                    AddressMailSentAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ExpiresAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    RevokedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    RevokedBy = table.Column<string>(type: "nvarchar(320)", maxLength: 320, nullable: true),
                    RevokeReason = table.Column<string>(type: "nvarchar(32)", maxLength: 32, nullable: true),
                    WipeRequested = table.Column<bool>(type: "bit", nullable: false),
                    ReplicaEnabled = table.Column<bool>(type: "bit", nullable: false),
                    AuditReplication = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    // Id alone forms the key, and no default value is set for it here, so each
                    // insert must supply its own Guid.
                    table.PrimaryKey("PK_DeviceSessions", x => x.Id);
                    // Because of the cascade, deleting a Users row also deletes all of that user's
                    // sessions. The Users table with an Id column must already exist when Up runs.
                    table.ForeignKey(
                        name: "FK_DeviceSessions_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index is non-unique, so many rows may share a PreviousTokenHash value,
            // including null.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceSessions_PreviousTokenHash",
                table: "DeviceSessions",
                column: "PreviousTokenHash");

            // Because this index is unique, inserting or updating a row to a TokenHash that
            // another row already holds fails.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceSessions_TokenHash",
                table: "DeviceSessions",
                column: "TokenHash",
                unique: true);

            // Indexing UserId speeds up finding a user's sessions, including the lookup the
            // cascade delete performs.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceSessions_UserId",
                table: "DeviceSessions",
                column: "UserId");
        }
    }

}
