/*
 * Adds cash register closing records to the SQLite schema. Up adds a nullable ClosedThrough date
 * to CashRegisters, creates the CashRegisterClosings table linked to a register through
 * CashRegisterId, and indexes that column. Down undoes these steps in reverse order.
 */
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
            // Dropping the table also removes its foreign key and index, so Down needs no separate
            // steps for them.
            migrationBuilder.DropTable(
                name: "CashRegisterClosings");

            // Any ClosedThrough values stored on existing registers are lost when the column goes.
            migrationBuilder.DropColumn(
                name: "ClosedThrough",
                table: "CashRegisters");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in CashRegisters take null here without needing a default
            // value.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ClosedThrough",
                table: "CashRegisters",
                type: "TEXT",
                nullable: true);

            // SQLite has no native decimal, date or Guid type, so these columns are declared as
            // TEXT; the 18/4 precision and scale are metadata only. ReopenedAt and ReopenedBy are
            // nullable for closings that were never reopened.
            migrationBuilder.CreateTable(
                name: "CashRegisterClosings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    CashRegisterId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Number = table.Column<int>(type: "INTEGER", nullable: false),
                    From = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    To = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    OpeningEur = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    IncomeEur = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    ExpenseEur = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    ClosingEur = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                    Note = table.Column<string>(type: "TEXT", nullable: true),
                    ClosedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    ClosedBy = table.Column<string>(type: "TEXT", nullable: false),
                    ReopenedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ReopenedBy = table.Column<string>(type: "TEXT", nullable: true),
                    CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CashRegisterClosings", x => x.Id);
                    table.ForeignKey(
                        name: "FK_CashRegisterClosings_CashRegisters_CashRegisterId",
                        column: x => x.CashRegisterId,
                        principalTable: "CashRegisters",
                        principalColumn: "Id");
                });

            // The index is not unique, so one register can hold many closings.
            migrationBuilder.CreateIndex(
                name: "IX_CashRegisterClosings_CashRegisterId",
                table: "CashRegisterClosings",
                column: "CashRegisterId");
        }
    }
}
