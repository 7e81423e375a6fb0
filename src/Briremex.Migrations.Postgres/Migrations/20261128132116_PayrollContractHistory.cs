/*
 * Creates, and on rollback drops, a PostgreSQL table that stores dated revisions of payroll
 * contracts for each employee. Up builds the table, links each row to an employee through a
 * foreign key and indexes that column; Down removes the table, and its key and index go with it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
#pragma warning disable CA1505

using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Postgres.Migrations;

/// <inheritdoc />
[DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261128132116_PayrollContractHistory")]
public partial class PayrollContractHistory : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "PayrollContractRevisions")
        ;
    }

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Id is the only key, so many rows can share a ContractKey with different Version values.
        // numeric(18,4) holds 14 integer digits and 4 decimals, such as 1234.5678. RecordedAtUtc
        // carries no time zone offset.
        migrationBuilder.CreateTable(
            name: "PayrollContractRevisions",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uuid", nullable: false),
                ContractKey = table.Column<Guid>(type: "uuid", nullable: false),
                Version = table.Column<int>(type: "integer", nullable: false),
                EmployeeId = table.Column<Guid>(type: "uuid", nullable: false),
                StartsOn = table.Column<DateOnly>(type: "date", nullable: false),
                EffectiveFrom = table.Column<DateOnly>(type: "date", nullable: false),
                FixedUntil = table.Column<DateOnly>(type: "date", nullable: true),
                EndedOn = table.Column<DateOnly>(type: "date", nullable: true),
                Position = table.Column<string>(type: "text", nullable: false),
                MonthlyGross = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                WeeklyHours = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                Reason = table.Column<string>(type: "text", nullable: false),
                RecordedAtUtc = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                RecordedBy = table.Column<string>(type: "text", nullable: false),
                CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_PayrollContractRevisions", x => x.Id);
                // No delete action is given, so the default NoAction applies: deleting an employee
                // who still has revision rows fails.
                table.ForeignKey(
                    name: "FK_PayrollContractRevisions_Employees_EmployeeId",
                    column: x => x.EmployeeId,
                    principalTable: "Employees",
                    principalColumn: "Id");
            });

        // Speeds up fetching one employee's revisions, and the foreign key check when an Employees
        // row is deleted.
        migrationBuilder.CreateIndex(
            name: "IX_PayrollContractRevisions_EmployeeId",
            table: "PayrollContractRevisions",
            column: "EmployeeId");
    }
}
