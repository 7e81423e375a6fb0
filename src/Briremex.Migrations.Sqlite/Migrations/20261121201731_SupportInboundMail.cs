/*
 * Entity Framework Core migration for SQLite that adds two nullable columns to SupportTickets and
 * creates the InboundMails and TicketAttachments tables, both tied to SupportMessages, along with
 * their indexes. Up adds the columns, then the tables, then the indexes. Down reverses this,
 * dropping the tables before the columns. Guid and DateTime values are stored as TEXT and bool
 * values as INTEGER, following SQLite's type affinities.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class SupportInboundMail : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the tables first also removes their foreign keys to SupportTickets and
            // SupportMessages before SupportTickets is altered.
            migrationBuilder.DropTable(
                name: "InboundMails");

            migrationBuilder.DropTable(
                name: "TicketAttachments");

            migrationBuilder.DropColumn(
                name: "ScheduledDispatchToken",
                table: "SupportTickets");

            migrationBuilder.DropColumn(
                name: "EmailReplyToken",
                table: "SupportTickets");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so tickets that already exist receive NULL and no default value is needed.
            migrationBuilder.AddColumn<string>(
                name: "EmailReplyToken",
                table: "SupportTickets",
                type: "TEXT",
                nullable: true);

            // Typed as Guid but stored as TEXT, like every Guid column in this migration.
            migrationBuilder.AddColumn<Guid>(
                name: "ScheduledDispatchToken",
                table: "SupportTickets",
                type: "TEXT",
                nullable: true);

            migrationBuilder.CreateTable(
                name: "InboundMails",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Automated = table.Column<bool>(type: "INTEGER", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    DeliveryKey = table.Column<string>(type: "TEXT", nullable: false),
                    MessageId = table.Column<string>(type: "TEXT", nullable: true),
                    Recipient = table.Column<string>(type: "TEXT", nullable: false),
                    Sender = table.Column<string>(type: "TEXT", nullable: false),
                    SenderVerified = table.Column<bool>(type: "INTEGER", nullable: false),
                    SupportMessageId = table.Column<Guid>(type: "TEXT", nullable: false),
                    TicketId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Id is a Guid with no default in the schema, so the row's key must be
                    // supplied on insert.
                    table.PrimaryKey("PK_InboundMails", x => x.Id);
                    // Cascade means deleting a support message also deletes every inbound mail row
                    // that points to it.
                    table.ForeignKey(
                        name: "FK_InboundMails_SupportMessages_SupportMessageId",
                        column: x => x.SupportMessageId,
                        principalTable: "SupportMessages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // No onDelete is given, so EF Core uses NoAction. When SQLite enforces foreign
                    // keys, deleting a ticket that still has inbound mail rows is rejected rather
                    // than cascaded.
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
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ByteCount = table.Column<int>(type: "INTEGER", nullable: false),
                    Content = table.Column<byte[]>(type: "BLOB", nullable: false),
                    ContentType = table.Column<string>(type: "TEXT", nullable: false),
                    FileName = table.Column<string>(type: "TEXT", nullable: false),
                    MessageId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TicketAttachments", x => x.Id);
                    // Cascade removes a message's attachments when the message is deleted.
                    table.ForeignKey(
                        name: "FK_TicketAttachments_SupportMessages_MessageId",
                        column: x => x.MessageId,
                        principalTable: "SupportMessages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique, so inserting a second row with a DeliveryKey that is already stored fails.
            // Each delivery key can be recorded at most once.
            migrationBuilder.CreateIndex(
                name: "IX_InboundMails_DeliveryKey",
                table: "InboundMails",
                column: "DeliveryKey",
                unique: true);

            // Backs lookups and cascade deletes by message.
            migrationBuilder.CreateIndex(
                name: "IX_InboundMails_SupportMessageId",
                table: "InboundMails",
                column: "SupportMessageId");

            // Backs lookups of a ticket's inbound mail and the check made when a ticket is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_InboundMails_TicketId",
                table: "InboundMails",
                column: "TicketId");

            // Backs the cascade from SupportMessages and the listing of a message's attachments.
            migrationBuilder.CreateIndex(
                name: "IX_TicketAttachments_MessageId",
                table: "TicketAttachments",
                column: "MessageId");
        }
    }
}
