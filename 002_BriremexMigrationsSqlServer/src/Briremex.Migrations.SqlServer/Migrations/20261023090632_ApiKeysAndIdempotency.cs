using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.SqlServer.Migrations
{
    public partial class ApiKeysAndIdempotency : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "ApiKeys");
            migrationBuilder.DropTable(name: "IdempotencyRecords");
        }
    }
}
