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
            migrationBuilder.AddColumn<string>(
                name: "VpdsWebhookInboxId",
                table: "DsBoxEditors",
                type: "TEXT",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "VpdsWebhookInboxId",
                table: "DsBoxOwners",
                type: "TEXT",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "VpdsWebhookInbox",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ScopeType = table.Column<string>(type: "TEXT", nullable: false),
                    ScopeId = table.Column<string>(type: "TEXT", nullable: false),
                    EventType = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeleteAfter = table.Column<DateTime>(type: "TEXT", nullable: true),
                    e_operation = table.Column<string>(type: "TEXT", nullable: true),
                    e_status_iteration = table.Column<string>(type: "TEXT", nullable: true),
                    e_message = table.Column<string>(type: "TEXT", nullable: true),
                    e_timestamp_utc = table.Column<string>(type: "TEXT", nullable: true),
                    e_id = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_VpdsWebhookInbox", x => x.Id);
                })
                .Annotation("Sqlite:Autoincrement", true);

            migrationBuilder.CreateIndex(
                name: "IX_DsBoxEditors_VpdsWebhookInboxId",
                table: "DsBoxEditors",
                column: "VpdsWebhookInboxId");

            migrationBuilder.CreateIndex(
                name: "IX_DsBoxOwners_VpdsWebhookInboxId",
                table: "DsBoxOwners",
                column: "VpdsWebhookInboxId");

            migrationBuilder.CreateIndex(
                name: "IX_VpdsWebhookInbox_DeleteAfter",
                table: "VpdsWebhookInbox",
                column: "DeleteAfter");

            migrationBuilder.CreateIndex(
                name: "IX_VpdsWebhookInbox_ScopeType_ScopeId_CreatedAt",
                table: "VpdsWebhookInbox",
                columns: new[] { "ScopeType", "ScopeId", "CreatedAt" });

            migrationBuilder.CreateIndex(
                name: "IX_VpdsWebhookInbox_Status_CreatedAt",
                table: "VpdsWebhookInbox",
                columns: new[] { "Status", "CreatedAt" });

            migrationBuilder.AddForeignKey(
                name: "FK_DsBoxEditors_VpdsWebhookInbox_VpdsWebhookInboxId",
                table: "DsBoxEditors",
                column: "VpdsWebhookInboxId",
                principalTable: "VpdsWebhookInbox",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            migrationBuilder.AddForeignKey(
                name: "FK_DsBoxOwners_VpdsWebhookInbox_VpdsWebhookInboxId",
                table: "DsBoxOwners",
                column: "VpdsWebhookInboxId",
                principalTable: "VpdsWebhookInbox",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_DsBoxEditors_VpdsWebhookInbox_VpdsWebhookInboxId",
                table: "DsBoxEditors");

            migrationBuilder.DropForeignKey(
                name: "FK_DsBoxOwners_VpdsWebhookInbox_VpdsWebhookInboxId",
                table: "DsBoxOwners");

            migrationBuilder.DropTable(
                name: "VpdsWebhookInbox");

            migrationBuilder.DropIndex(
                name: "IX_DsBoxEditors_VpdsWebhookInboxId",
                table: "DsBoxEditors");

            migrationBuilder.DropIndex(
                name: "IX_DsBoxOwners_VpdsWebhookInboxId",
                table: "DsBoxOwners");

            migrationBuilder.DropColumn(
                name: "VpdsWebhookInboxId",
                table: "DsBoxEditors");

            migrationBuilder.DropColumn(
                name: "VpdsWebhookInboxId",
                table: "DsBoxOwners");
        }
    }
}
