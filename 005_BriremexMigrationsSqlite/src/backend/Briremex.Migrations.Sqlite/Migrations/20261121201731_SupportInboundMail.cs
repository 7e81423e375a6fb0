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
    }
}
