using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

/// <inheritdoc />
[Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261025131307_DeviceSessions")]
public partial class DeviceSessions : Migration {
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder) {
        migrationBuilder.DropTable(
            name: "DeviceSessions");

    }
}
