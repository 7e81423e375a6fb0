using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.Postgres.Migrations
{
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
