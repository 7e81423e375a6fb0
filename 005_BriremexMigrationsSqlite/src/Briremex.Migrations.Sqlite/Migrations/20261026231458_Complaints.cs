using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.Sqlite.Migrations;

[DbContext(typeof(AppDbContext))]
[Migration("20261026231458_Complaints")]
public partial class Complaints : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable("Complaints");
    }
}
