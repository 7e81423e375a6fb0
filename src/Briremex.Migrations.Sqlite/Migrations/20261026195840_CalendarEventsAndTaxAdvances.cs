/*
 * Entity Framework Core migration for the SQLite schema. Up adds two required integer period
 * columns to Companies and creates the CalendarEvents table. Down undoes these changes, removing
 * the table first and then the two columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261026195840_CalendarEventsAndTaxAdvances")]
    public partial class CalendarEventsAndTaxAdvances : Migration
    {

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The default of 0 gives every existing Companies row a value, because SQLite rejects
            // adding a NOT NULL column whose default is NULL.
            migrationBuilder.AddColumn<int>(
                name: "IncomeTaxAdvancePeriod",
                table: "Companies",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Like the column above, existing companies receive 0 here until the application sets
            // another value.
            migrationBuilder.AddColumn<int>(
                name: "VehicleTaxAdvancePeriod",
                table: "Companies",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // SQLite stores Guid, DateTime, DateOnly and TimeOnly values as TEXT and bool as
            // INTEGER. Note, Time and UpdatedAt are the only nullable columns.
            migrationBuilder.CreateTable(
                name: "CalendarEvents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedBy = table.Column<string>(type: "TEXT", nullable: false),
                    Date = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Done = table.Column<bool>(type: "INTEGER", nullable: false),
                    Kind = table.Column<int>(type: "INTEGER", nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    Time = table.Column<TimeOnly>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The key is the Id column alone, so one company can hold any number of
                    // events.
                    table.PrimaryKey("PK_CalendarEvents", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table discards every stored calendar event, and rolling back does not
            // preserve them.
            migrationBuilder.DropTable(
                name: "CalendarEvents");

            // Removing the column loses each company's stored income tax advance period.
            migrationBuilder.DropColumn(
                name: "IncomeTaxAdvancePeriod",
                table: "Companies");

            migrationBuilder.DropColumn(
                name: "VehicleTaxAdvancePeriod",
                table: "Companies");
        }
    }
}
