using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.SqlServer.Migrations
{
    public partial class CashRegisterClosings : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "CashRegisterClosings");

            migrationBuilder.DropColumn(
                name: "ClosedThrough",
                table: "CashRegisters");
        }
    }
}
