/*
 * EF Core migration for the SQLite provider that adds two independent tables, each keyed by a text
 * Id and keeping a request body as raw bytes with the time it was received. Up creates the tables
 * and Down drops them. Neither table has foreign keys or indexes beyond its primary key, so the
 * order of creation and removal has no constraint.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional
#pragma warning disable CA1861, IDE1006, MA0048, MA0049, MA0097, SA1118, SA1204, SA1649, SA1402

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261124194616_VpdsWebhookInboxes")]
    public partial class VpdsWebhookInboxes : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // SQLite has no native GUID, boolean or date types, so the provider stores
            // ProviderCompany and ReceivedAt as TEXT and IsTest as INTEGER 0 or 1.
            migrationBuilder.CreateTable(
                name: "VpdsPartnerEvents",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    EventType = table.Column<string>(type: "TEXT", nullable: false),
                    IsTest = table.Column<bool>(type: "INTEGER", nullable: false),
                    ProviderCompany = table.Column<Guid>(type: "TEXT", nullable: true),
                    RawBody = table.Column<byte[]>(type: "BLOB", nullable: false),
                    ReceivedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The text Id is the only key, so inserting an Id that is already stored fails
                    // instead of adding a second row.
                    table.PrimaryKey("PK_VpdsPartnerEvents", x => x.Id);
                });

            // Besides the body and signature, this table keeps an integer Attempts counter plus
            // nullable HTTP status and timestamp columns that may hold null for a row.
            migrationBuilder.CreateTable(
                name: "VpdsSelections",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Attempts = table.Column<int>(type: "INTEGER", nullable: false),
                    ContentType = table.Column<string>(type: "TEXT", nullable: false),
                    ForwardedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastHttpStatus = table.Column<int>(type: "INTEGER", nullable: true),
                    NextAttemptAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    RawBody = table.Column<byte[]>(type: "BLOB", nullable: false),
                    ReceivedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Signature = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VpdsSelections", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the tables also deletes every row in them, so rolling back loses all stored
            // bodies.
            migrationBuilder.DropTable(
                name: "VpdsPartnerEvents");

            migrationBuilder.DropTable(
                name: "VpdsSelections");
        }
    }
}
