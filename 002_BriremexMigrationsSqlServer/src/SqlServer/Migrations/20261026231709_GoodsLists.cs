#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    public partial class GoodsLists : Migration
    {
        
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "GoodsListLines");

            migrationBuilder.DropTable(
                name: "GoodsLists");
        }
    }
}
