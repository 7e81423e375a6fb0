using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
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
