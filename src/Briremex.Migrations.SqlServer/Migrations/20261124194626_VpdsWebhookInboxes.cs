/*
 * Entity Framework Core migration that creates two SQL Server tables, each keyed by a string Id,
 * storing a raw request body as bytes alongside its receive time. Up creates both tables and Down
 * drops them.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261124194626_VpdsWebhookInboxes")]
    public partial class VpdsWebhookInboxes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each event row keeps its body as varbinary bytes plus its event type, a test flag
            // and an optional provider company Guid.
            migrationBuilder.CreateTable(
                name: "VpdsPartnerEvents",
                columns: table => new
                {
                    Id = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    EventType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    IsTest = table.Column<bool>(type: "bit", nullable: false),
                    ProviderCompany = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    RawBody = table.Column<byte[]>(type: "varbinary(max)", nullable: false),
                    ReceivedAt = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    // The Id is the primary key, so inserting a duplicate Id fails. The
                    // nvarchar(450) type keeps the key within the 900-byte SQL Server index key
                    // limit.
                    table.PrimaryKey("PK_VpdsPartnerEvents", x => x.Id);
                });

            // Beside the body and signature, this table tracks delivery with an attempt count, the
            // last HTTP status, and the next-attempt and forwarded times. These last three are
            // nullable, so a row can exist before any of them is set.
            migrationBuilder.CreateTable(
                name: "VpdsSelections",
                columns: table => new
                {
                    Id = table.Column<string>(type: "nvarchar(450)", nullable: false),
                    Attempts = table.Column<int>(type: "int", nullable: false),
                    ContentType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ForwardedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    LastHttpStatus = table.Column<int>(type: "int", nullable: true),
                    NextAttemptAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    RawBody = table.Column<byte[]>(type: "varbinary(max)", nullable: false),
                    ReceivedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Signature = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VpdsSelections", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Neither table has foreign keys, so the drop order does not matter. Dropping discards
            // all stored rows.
            migrationBuilder.DropTable(
                name: "VpdsPartnerEvents");

            migrationBuilder.DropTable(
                name: "VpdsSelections");
        }
    }
}
