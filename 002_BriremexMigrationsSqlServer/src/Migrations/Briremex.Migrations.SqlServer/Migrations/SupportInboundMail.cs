using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.SqlServer.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261121201759_SupportInboundMail")]
public partial class SupportInboundMail : Migration
{
    #region Protected Methods

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable("InboundMails");

        migrationBuilder.DropTable("TicketAttachments");

        migrationBuilder.DropColumn("ScheduledDispatchToken", "SupportTickets");

        migrationBuilder.DropColumn("EmailReplyToken", "SupportTickets");
    }

    #endregion
}
