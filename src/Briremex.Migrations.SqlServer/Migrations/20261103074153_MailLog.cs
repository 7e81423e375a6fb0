/*
 * Entity Framework Core migration that creates the MailLogs table, keyed by a GUID, with a
 * timestamp, a bit for attachments and text columns for category, provider, status, subject,
 * recipient and optional error. Up builds the table when the migration is applied and Down drops
 * it when it is reverted, so the two stay exact inverses.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261103074153_MailLog")]
    public partial class MailLog : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every text column is nvarchar(max) with no length cap, and only Error allows null,
            // so each insert must supply all the others. Id has no database default here, so its
            // value must come with the row.
            migrationBuilder.CreateTable(
                name: "MailLogs",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    At = table.Column<DateTime>(type: "datetime2", nullable: false),
                    Category = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Error = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    HasAttachment = table.Column<bool>(type: "bit", nullable: false),
                    Provider = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Status = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Subject = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    To = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    // The key covers only Id, so every row needs a distinct GUID and a duplicate
                    // insert fails.
                    table.PrimaryKey("PK_MailLogs", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every logged row, so reverting this migration loses the
            // mail history.
            migrationBuilder.DropTable(
                name: "MailLogs");
        }
    }
}
