/*
 * Adds a nullable ClosedThrough date to CashRegisters and a CashRegisterClosings table that holds
 * one row per closing of a register, with a foreign key and index on CashRegisterId. Up adds the
 * column, then creates the table and its index. Down undoes both steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.SqlServer.Migrations
{
    public partial class CashRegisterClosings : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the table first, mirroring Up backwards, so the schema steps back in the
            // order it was built.
            migrationBuilder.DropTable(
                name: "CashRegisterClosings");

            migrationBuilder.DropColumn(
                name: "ClosedThrough",
                table: "CashRegisters");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows that already exist in CashRegisters get null and need no default
            // value.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ClosedThrough",
                table: "CashRegisters",
                type: "date",
                nullable: true);

            // Money columns use decimal(18,4), which allows 14 integer digits and 4 fractional
            // ones, so 12345.6789 is stored exactly. ReopenedAt and ReopenedBy are nullable, while
            // ClosedAt and ClosedBy are required.
            migrationBuilder.CreateTable(
                name: "CashRegisterClosings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CashRegisterId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Number = table.Column<int>(type: "int", nullable: false),
                    From = table.Column<DateOnly>(type: "date", nullable: false),
                    To = table.Column<DateOnly>(type: "date", nullable: false),
                    OpeningEur = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    IncomeEur = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    ExpenseEur = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    ClosingEur = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    ClosedAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    ClosedBy = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    ReopenedAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    ReopenedBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CashRegisterClosings", x => x.Id);
                    // No delete action is given, so by default the database rejects deleting a
                    // register that still has closing rows.
                    table.ForeignKey(
                        name: "FK_CashRegisterClosings_CashRegisters_CashRegisterId",
                        column: x => x.CashRegisterId,
                        principalTable: "CashRegisters",
                        principalColumn: "Id");
                });

            // Indexes the foreign key column so that closings can be looked up by register without
            // scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_CashRegisterClosings_CashRegisterId",
                table: "CashRegisterClosings",
                column: "CashRegisterId");
        }
    }
}
