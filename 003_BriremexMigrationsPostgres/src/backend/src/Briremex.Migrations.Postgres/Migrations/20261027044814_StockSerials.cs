using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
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
