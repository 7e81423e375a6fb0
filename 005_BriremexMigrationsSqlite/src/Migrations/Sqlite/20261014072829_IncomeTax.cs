#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261014072829_IncomeTax")]
    public partial class IncomeTax : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <inheritdoc />
        protected override void Up(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "Basic",
                table: "PaySlip",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "Long",
                table: "PaySlip",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<bool>(
                name: "Short",
                table: "PaySlip",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);
        }

        /// <inheritdoc />
        protected override void Down(Microsoft.EntityFrameworkCore.Migrations.MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Basic",
                table: "PaySlip");

            migrationBuilder.DropColumn(
                name: "Long",
                table: "PaySlip");

            migrationBuilder.DropColumn(
                name: "Short",
                table: "PaySlip");
        }
    }
}
