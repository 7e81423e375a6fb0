using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    public partial class AccrualSchedules : Migration {
        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.DropTable(
                name: "AccrualScheduleMonths");

            migrationBuilder.DropTable(
                name: "AccrualSchedules");
        }
    }
}
