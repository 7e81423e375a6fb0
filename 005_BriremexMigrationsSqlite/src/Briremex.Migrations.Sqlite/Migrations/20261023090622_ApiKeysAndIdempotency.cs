using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

/// <inheritdoc />
public partial class ApiKeysAndIdempotency : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(name: "ApiKeys");

        migrationBuilder.DropTable(name: "IdempotencyRecords");
    }
}
