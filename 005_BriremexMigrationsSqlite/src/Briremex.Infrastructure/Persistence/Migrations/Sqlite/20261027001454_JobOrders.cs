using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

/// <summary>SQLite migration for job orders and their lines.</summary>
public partial class JobOrders : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(name: "JobOrderLines");

        migrationBuilder.DropTable(name: "JobOrders");
    }
}
