using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    public partial class PayrollContractHistory : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PayrollContractRevisions");
        }
    }
}
