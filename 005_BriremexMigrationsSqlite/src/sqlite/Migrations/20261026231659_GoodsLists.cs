using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Sqlite.Migrations;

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
