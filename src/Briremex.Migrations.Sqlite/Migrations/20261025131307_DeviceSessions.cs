/*
 * Defines an Entity Framework Core migration for SQLite that adds a DeviceSessions table, each row
 * owned by one user. Up creates the table, its primary key, a cascading foreign key to Users and
 * three indexes. Down reverses it by dropping the table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

/// <inheritdoc />
[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261025131307_DeviceSessions")]
public partial class DeviceSessions : Migration {
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder) {
        // Only the table is dropped here, because SQLite removes a table's indexes along with the
        // table and the foreign key is declared on the table itself.
        migrationBuilder.DropTable(
            name: "DeviceSessions");

    }

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // SQLite has no native Guid, DateTime or bool types, so Guid and DateTime columns are
        // stored as TEXT and bool columns as INTEGER. SQLite does not enforce maxLength on TEXT
        // columns, so those limits are recorded in the EF model but not checked by the database.
        migrationBuilder.CreateTable(
            name: "DeviceSessions",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                UserId = table.Column<Guid>(type: "TEXT", nullable: false),
                Name = table.Column<string>(type: "TEXT", maxLength: 80, nullable: false),
                Platform = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                ShellVersion = table.Column<string>(type: "TEXT", maxLength: 32, nullable: true),
                Prefix = table.Column<string>(type: "TEXT", maxLength: 16, nullable: false),
                TokenHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                PreviousTokenHash = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                PreviousValidUntil = table.Column<DateTime>(type: "TEXT", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                LastSeenAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                LastSequenceAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                LastSeenIp = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                LastSeenCountry = table.Column<string>(type: "TEXT", maxLength: 2, nullable: true),
                AddressMailSentAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                ExpiresAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                RevokedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                RevokedBy = table.Column<string>(type: "TEXT", maxLength: 320, nullable: true),
                RevokeReason = table.Column<string>(type: "TEXT", maxLength: 32, nullable: true),
                WipeRequested = table.Column<bool>(type: "INTEGER", nullable: false),
                ReplicaEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                AuditReplication = table.Column<bool>(type: "INTEGER", nullable: false)
            },
            constraints: table =>
            {
                // Id is the only key column, so each session row is identified by its Guid alone.
                table.PrimaryKey("PK_DeviceSessions", x => x.Id);
                // With Cascade, deleting a Users row also deletes every DeviceSessions row whose
                // UserId points to it. A UserId with no matching user is rejected only when SQLite
                // foreign key checks are turned on.
                table.ForeignKey(
                    name: "FK_DeviceSessions_Users_UserId",
                    column: x => x.UserId,
                    principalTable: "Users",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // PreviousTokenHash is nullable and not unique, so this index allows any number of rows
        // with null or repeated values.
        migrationBuilder.CreateIndex(
            name: "IX_DeviceSessions_PreviousTokenHash",
            table: "DeviceSessions",
            column: "PreviousTokenHash");

        // Unique, so inserting or updating a row whose TokenHash is already stored in another row
        // fails.
        migrationBuilder.CreateIndex(
            name: "IX_DeviceSessions_TokenHash",
            table: "DeviceSessions",
            column: "TokenHash",
            unique: true);

        // This index speeds up lookups of one user's sessions and the cascade delete from Users.
        migrationBuilder.CreateIndex(
            name: "IX_DeviceSessions_UserId",
            table: "DeviceSessions",
            column: "UserId");
    }
}
