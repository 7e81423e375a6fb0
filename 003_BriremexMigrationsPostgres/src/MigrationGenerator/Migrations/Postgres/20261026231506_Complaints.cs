using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    public partial class Complaints : Migration
    {

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "Complaints");
        }
    }
}
