using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
	partial class StockSerials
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
