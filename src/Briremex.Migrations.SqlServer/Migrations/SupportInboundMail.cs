/*
 * EF Core migration that adds inbound e-mail storage for support tickets: Up gives SupportTickets
 * two nullable token columns, creates an InboundMails table tied to both a ticket and a support
 * message, creates a TicketAttachments table holding file bytes per support message, and indexes
 * their foreign keys. Down undoes these changes in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261121201759_SupportInboundMail")]
public partial class SupportInboundMail : Migration
{
    #region Protected Methods

    /// <summary>
    /// Reverts Up in the opposite order, so the new tables go before the SupportTickets columns are
    /// removed.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping a table in SQL Server also removes its indexes and foreign keys, so the four
        // indexes from Up need no separate DropIndex calls.
        migrationBuilder.DropTable("InboundMails");

        migrationBuilder.DropTable("TicketAttachments");

        // Any values stored in the two token columns are lost when they are dropped.
        migrationBuilder.DropColumn("ScheduledDispatchToken", "SupportTickets");

        migrationBuilder.DropColumn("EmailReplyToken", "SupportTickets");
    }

    #endregion

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Both new columns are nullable, so existing ticket rows get NULL and no default value is
        // needed.
        migrationBuilder.AddColumn<string>(
            name: "EmailReplyToken",
            table: "SupportTickets",
            type: "nvarchar(max)",
            nullable: true);

        migrationBuilder.AddColumn<Guid>(
            name: "ScheduledDispatchToken",
            table: "SupportTickets",
            type: "uniqueidentifier",
            nullable: true);

        migrationBuilder.CreateTable(
            name: "InboundMails",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                Automated = table.Column<bool>(type: "bit", nullable: false),
                CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                DeliveryKey = table.Column<string>(type: "nvarchar(450)", nullable: false),
                MessageId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Recipient = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Sender = table.Column<string>(type: "nvarchar(max)", nullable: false),
                SenderVerified = table.Column<bool>(type: "bit", nullable: false),
                SupportMessageId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                TicketId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_InboundMails", x => x.Id);
                // Cascade means deleting a support message also deletes the InboundMails rows that
                // point to it.
                table.ForeignKey(
                    name: "FK_InboundMails_SupportMessages_SupportMessageId",
                    column: x => x.SupportMessageId,
                    principalTable: "SupportMessages",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // With no onDelete given, this key uses the builder's default of no action, so
                // deleting a ticket that still has InboundMails rows fails until those rows are
                // removed.
                table.ForeignKey(
                    name: "FK_InboundMails_SupportTickets_TicketId",
                    column: x => x.TicketId,
                    principalTable: "SupportTickets",
                    principalColumn: "Id");
            });

        migrationBuilder.CreateTable(
            name: "TicketAttachments",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                ByteCount = table.Column<int>(type: "int", nullable: false),
                Content = table.Column<byte[]>(type: "varbinary(max)", nullable: false),
                ContentType = table.Column<string>(type: "nvarchar(max)", nullable: false),
                FileName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                MessageId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_TicketAttachments", x => x.Id);
                // Deleting a support message also deletes its attachments and their stored Content
                // bytes.
                table.ForeignKey(
                    name: "FK_TicketAttachments_SupportMessages_MessageId",
                    column: x => x.MessageId,
                    principalTable: "SupportMessages",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
            });

        // DeliveryKey is nvarchar(450), not nvarchar(max), because SQL Server cannot use a
        // max-length column as an index key. The unique flag makes a second row with the same
        // DeliveryKey fail on insert.
        migrationBuilder.CreateIndex(
            name: "IX_InboundMails_DeliveryKey",
            table: "InboundMails",
            column: "DeliveryKey",
            unique: true);

        // Indexes on the foreign key columns support lookups by message or ticket and the row
        // checks made when a message is deleted.
        migrationBuilder.CreateIndex(
            name: "IX_InboundMails_SupportMessageId",
            table: "InboundMails",
            column: "SupportMessageId");

        migrationBuilder.CreateIndex(
            name: "IX_InboundMails_TicketId",
            table: "InboundMails",
            column: "TicketId");

        migrationBuilder.CreateIndex(
            name: "IX_TicketAttachments_MessageId",
            table: "TicketAttachments",
            column: "MessageId");
    }
}
