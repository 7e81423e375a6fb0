/*
 * Entity Framework Core migration that adds the DeviceSessions table to the Postgres schema, with
 * one row per session tied to a user. Up creates the table with its primary key and a cascading
 * foreign key to Users, then adds three indexes. The indexes must come after CreateTable, because
 * they refer to the new table. Down reverses all of this with a single table drop.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261025131310_DeviceSessions")]
    public partial class DeviceSessions : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its primary key, foreign key and all three indexes
            // created in Up, so Down needs no separate DropIndex calls.
            migrationBuilder.DropTable(
                name: "DeviceSessions");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The DateTime columns are "timestamp without time zone", so Postgres stores no offset
            // and values are kept as written. The string lengths are enforced by the database, so
            // an insert longer than the limit fails; for example, LastSeenCountry takes at most 2
            // characters.
            migrationBuilder.CreateTable(
                name: "DeviceSessions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    UserId = table.Column<Guid>(type: "uuid", nullable: false),
                    Name = table.Column<string>(type: "character varying(80)", maxLength: 80, nullable: false),
                    Platform = table.Column<string>(type: "character varying(16)", maxLength: 16, nullable: false),
                    ShellVersion = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: true),
                    Prefix = table.Column<string>(type: "character varying(16)", maxLength: 16, nullable: false),
                    TokenHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    PreviousTokenHash = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: true),
                    PreviousValidUntil = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    LastSeenAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastSequenceAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastSeenIp = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: true),
                    LastSeenCountry = table.Column<string>(type: "character varying(2)", maxLength: 2, nullable: true),
                    AddressMailSentAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ExpiresAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    RevokedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    RevokedBy = table.Column<string>(type: "character varying(320)", maxLength: 320, nullable: true),
                    RevokeReason = table.Column<string>(type: "character varying(32)", maxLength: 32, nullable: true),
                    WipeRequested = table.Column<bool>(type: "boolean", nullable: false),
                    ReplicaEnabled = table.Column<bool>(type: "boolean", nullable: false),
                    AuditReplication = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    // Id is a non-null uuid and the only key, so each session row is addressed by
                    // it alone.
                    table.PrimaryKey("PK_DeviceSessions", x => x.Id);
                    // Cascade means deleting a Users row deletes every DeviceSessions row with
                    // that UserId. A Users table keyed by Id must already exist when this
                    // migration runs.
                    table.ForeignKey(
                        name: "FK_DeviceSessions_Users_UserId",
                        column: x => x.UserId,
                        principalTable: "Users",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index is not unique, and the column is nullable, so any number of rows may
            // share a value or hold null.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceSessions_PreviousTokenHash",
                table: "DeviceSessions",
                column: "PreviousTokenHash");

            // Unique, so an insert or update that repeats an existing TokenHash is rejected by the
            // database.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceSessions_TokenHash",
                table: "DeviceSessions",
                column: "TokenHash",
                unique: true);

            // Postgres does not index foreign-key columns on its own, so this index serves
            // per-user lookups and the cascade delete from Users.
            migrationBuilder.CreateIndex(
                name: "IX_DeviceSessions_UserId",
                table: "DeviceSessions",
                column: "UserId");
        }
    }
}
