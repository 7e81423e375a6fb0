using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    public partial class JobOrders : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "JobOrderLines");

            migrationBuilder.DropTable(
                name: "JobOrders");
        }
    }
}
