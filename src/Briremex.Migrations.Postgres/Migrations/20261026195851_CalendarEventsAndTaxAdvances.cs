/*
 * Changes the PostgreSQL schema for AppDbContext. Up adds two required integer period columns to
 * Companies and creates the CalendarEvents table. Down removes the same three objects, returning
 * the schema to its prior shape. EF Core runs Up when the database is updated past this migration
 * and Down when it is rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261026195851_CalendarEventsAndTaxAdvances")]
    public partial class CalendarEventsAndTaxAdvances : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so every existing Companies row is filled with 0 when it
            // is added.
            migrationBuilder.AddColumn<int>(
                name: "IncomeTaxAdvancePeriod",
                table: "Companies",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // As with the income column, existing rows start at 0.
            migrationBuilder.AddColumn<int>(
                name: "VehicleTaxAdvancePeriod",
                table: "Companies",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Date is required while Time is nullable, so an event can carry a day without a time
            // of day. Note and UpdatedAt may also be null.
            migrationBuilder.CreateTable(
                name: "CalendarEvents",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CreatedBy = table.Column<string>(type: "text", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    Done = table.Column<bool>(type: "boolean", nullable: false),
                    Kind = table.Column<int>(type: "integer", nullable: false),
                    Note = table.Column<string>(type: "text", nullable: true),
                    Time = table.Column<TimeOnly>(type: "time without time zone", nullable: true),
                    Title = table.Column<string>(type: "text", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CalendarEvents", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table and columns deletes any stored calendar events and period values.
            // Running Up again does not restore them.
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
