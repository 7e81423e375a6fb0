/*
 * Adds the SQLite table that stores payroll contract revisions, one row per revision, each linked
 * to a row in Employees. Up creates the table, its primary key, an employee foreign key and an
 * index on that key. Down reverses Up by dropping the table.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261128132113_PayrollContractHistory")]
    public partial class PayrollContractHistory : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table deletes every stored revision row, and its index and foreign key
            // go with it, so Down loses data that Up cannot restore.
            migrationBuilder.DropTable(
                name: "PayrollContractRevisions");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Every column is required except FixedUntil and EndedOn. Guids, dates and decimals
            // all use SQLite's TEXT type.
            migrationBuilder.CreateTable(
                name: "PayrollContractRevisions",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    ContractKey = table.Column<Guid>(type: "TEXT", nullable: false),
                    Version = table.Column<int>(type: "INTEGER", nullable: false),
                    EmployeeId = table.Column<Guid>(type: "TEXT", nullable: false),
                    StartsOn = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    EffectiveFrom = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    FixedUntil = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    EndedOn = table.Column<DateOnly>(type: "TEXT", nullable: true),
                    Position = table.Column<string>(type: "TEXT", nullable: false),
                    MonthlyGross = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    WeeklyHours = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    Reason = table.Column<string>(type: "TEXT", nullable: false),
                    RecordedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    RecordedBy = table.Column<string>(type: "TEXT", nullable: false),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Id alone is the key. ContractKey and Version get no unique constraint here,
                    // so one contract key can repeat a version number.
                    table.PrimaryKey("PK_PayrollContractRevisions", x => x.Id);
                    // No onDelete is given, so the action is NoAction. When SQLite enforces
                    // foreign keys, deleting an employee who still has revisions fails rather than
                    // cascading.
                    table.ForeignKey(
                        name: "FK_PayrollContractRevisions_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id");
                });

            // Indexing EmployeeId serves lookups of an employee's revisions and the foreign-key
            // check when an Employees row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_PayrollContractRevisions_EmployeeId",
                table: "PayrollContractRevisions",
                column: "EmployeeId");
        }
    }
}
