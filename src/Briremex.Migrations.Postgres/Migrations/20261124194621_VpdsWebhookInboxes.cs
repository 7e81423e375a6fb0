/*
 * Adds two PostgreSQL tables that keep incoming payloads as raw bytes next to their metadata, tied
 * by the attributes to AppDbContext and this migration id. Up creates both tables, and Down drops
 * them again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261124194621_VpdsWebhookInboxes")]
    public partial class VpdsWebhookInboxes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // RawBody is bytea, so payload bytes are stored without text decoding; ProviderCompany
            // may be null.
            migrationBuilder.CreateTable(
                name: "VpdsPartnerEvents",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    EventType = table.Column<string>(type: "text", nullable: false),
                    IsTest = table.Column<bool>(type: "boolean", nullable: false),
                    ProviderCompany = table.Column<Guid>(type: "uuid", nullable: true),
                    RawBody = table.Column<byte[]>(type: "bytea", nullable: false),
                    ReceivedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    // The text Id is the only key or index, so inserting a duplicate Id fails, and
                    // lookups by other columns have no index.
                    table.PrimaryKey("PK_VpdsPartnerEvents", x => x.Id);
                });

            // ForwardedAt, LastHttpStatus and NextAttemptAt are nullable, so a row can be inserted
            // with only the body, content type, signature, attempt count and receive time set.
            migrationBuilder.CreateTable(
                name: "VpdsSelections",
                columns: table => new
                {
                    Id = table.Column<string>(type: "text", nullable: false),
                    Attempts = table.Column<int>(type: "integer", nullable: false),
                    ContentType = table.Column<string>(type: "text", nullable: false),
                    ForwardedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    LastHttpStatus = table.Column<int>(type: "integer", nullable: true),
                    NextAttemptAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    RawBody = table.Column<byte[]>(type: "bytea", nullable: false),
                    ReceivedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Signature = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // As with the first table, Id alone is indexed and unique.
                    table.PrimaryKey("PK_VpdsSelections", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Neither table references the other, so the drop order is free; dropping deletes
            // every stored row.
            migrationBuilder.DropTable(
                name: "VpdsPartnerEvents");

            // Reverses the second CreateTable in Up.
            migrationBuilder.DropTable(
                name: "VpdsSelections");
        }
    }
}
