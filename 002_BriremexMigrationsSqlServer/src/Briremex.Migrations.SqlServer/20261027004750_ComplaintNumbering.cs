using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261027004750_ComplaintNumbering")]
    public partial class ComplaintNumbering : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "Complaints",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "Year",
                table: "Complaints",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_Complaints_CompanyId_Year_Sequence",
                table: "Complaints",
                columns: new[] { "CompanyId", "Year", "Sequence" },
                unique: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropIndex(
                name: "IX_Complaints_CompanyId_Year_Sequence",
                table: "Complaints");

            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "Complaints");

            migrationBuilder.DropColumn(
                name: "Year",
                table: "Complaints");
        }
    }
}
