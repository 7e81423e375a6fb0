using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;
#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

public partial class RetailSales : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "RetailSales");
    }
}
