using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    public partial class StockSerials : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "StockSerials");

            migrationBuilder.DropColumn(
                name: "TracksBatches",
                table: "StockItems");

            migrationBuilder.DropColumn(
                name: "TracksSerialNumbers",
                table: "StockItems");
        }
    }
}
