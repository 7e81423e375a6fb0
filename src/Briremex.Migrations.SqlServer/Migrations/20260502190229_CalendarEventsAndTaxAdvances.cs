/*
 * EF Core schema migration bound to AppDbContext. Up adds two non-nullable integer columns to
 * Companies and creates the CalendarEvents table. Down drops that table and then both columns,
 * returning the schema to its earlier shape. Entity Framework runs Up when applying the migration
 * and Down when reverting it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.SqlServer.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261026195900_CalendarEventsAndTaxAdvances")]
    public partial class CalendarEventsAndTaxAdvances : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable, SQL Server needs a value for rows already in
            // Companies, so each existing row gets 0; the next column is added the same way.
            migrationBuilder.AddColumn<int>(
                name: "IncomeTaxAdvancePeriod",
                table: "Companies",
                type: "int",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "VehicleTaxAdvancePeriod",
                table: "Companies",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // Date and Time are separate columns, a date and a nullable time, so an event can have
            // a day without a time of day.
            migrationBuilder.CreateTable(
                name: "CalendarEvents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    CreatedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    Done = table.Column<bool>(type: "bit", nullable: false),
                    Kind = table.Column<int>(type: "int", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Time = table.Column<TimeOnly>(type: "time", nullable: true),
                    Title = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // The table definition gives Id no database default, so each insert must
                    // supply its Guid.
                    table.PrimaryKey("PK_CalendarEvents", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down reverses Up: the table created last is dropped first, then both added columns,
            // and any data they held is lost.
            migrationBuilder.DropTable(
                name: "CalendarEvents");

            migrationBuilder.DropColumn(
                name: "IncomeTaxAdvancePeriod",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "VehicleTaxAdvancePeriod",
                table: "Companies");
        }
    }
}
