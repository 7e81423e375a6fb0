using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NpgsqlTypes;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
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
