#pragma warning disable CA1505

using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Postgres.Migrations;

/// <inheritdoc />
public partial class PayrollContractHistory : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "PayrollContractRevisions")
        ;
    }
}
