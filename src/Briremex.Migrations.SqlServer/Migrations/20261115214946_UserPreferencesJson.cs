/*
 * Adds a nullable PreferencesJson text column to Users when applied and drops it on rollback.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261115214946_UserPreferencesJson")]
    public partial class UserPreferencesJson : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing user rows need no default; values are capped at 4000
            // characters.
            migrationBuilder.AddColumn<string>("PreferencesJson", "Users", "nvarchar(4000)", nullable: true, maxLength: 4000);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back discards any preference text already stored.
            migrationBuilder.DropColumn("PreferencesJson", "Users");
        }
    }
}
