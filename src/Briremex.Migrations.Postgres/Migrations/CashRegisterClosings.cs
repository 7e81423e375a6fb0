/*
 * Adds a nullable ClosedThrough date column to CashRegisters and creates a CashRegisterClosings
 * table in PostgreSQL, linked to CashRegisters by a foreign key and indexed on that key. Up adds
 * the column, then builds the table, its keys and its index. Down drops the table and then removes
 * the column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NpgsqlTypes;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261128125107_CashRegisterClosings")]
    public partial class CashRegisterClosings : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also drops its primary key, foreign key and index, so Down needs
            // no separate DropIndex or DropForeignKey calls.
            migrationBuilder.DropTable(
                name: "CashRegisterClosings");

            // Any dates stored in ClosedThrough are lost; the other CashRegisters columns and rows
            // are left as they are.
            migrationBuilder.DropColumn(
                name: "ClosedThrough",
                table: "CashRegisters");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable, the column can be added without a default, and existing
            // CashRegisters rows get null.
            migrationBuilder.AddColumn<DateOnly>(
                name: "ClosedThrough",
                table: "CashRegisters",
                type: "date",
                nullable: true);

            // Money columns are numeric(18,4), which allows 14 digits before the point and 4
            // after, as in 12345678901234.5678. Only Note, ReopenedAt and ReopenedBy accept null,
            // and CompanyId gets no foreign key here.
            migrationBuilder.CreateTable(
                name: "CashRegisterClosings",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CashRegisterId = table.Column<Guid>(type: "uuid", nullable: false),
                    Number = table.Column<int>(type: "integer", nullable: false),
                    From = table.Column<DateOnly>(type: "date", nullable: false),
                    To = table.Column<DateOnly>(type: "date", nullable: false),
                    OpeningEur = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    IncomeEur = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    ExpenseEur = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    ClosingEur = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    Note = table.Column<string>(type: "text", nullable: true),
                    ClosedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    ClosedBy = table.Column<string>(type: "text", nullable: false),
                    ReopenedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: true),
                    ReopenedBy = table.Column<string>(type: "text", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // Id has no database default, so every insert must supply its uuid.
                    table.PrimaryKey("PK_CashRegisterClosings", x => x.Id);
                    // Because no onDelete is given, the action is NoAction, so deleting a cash
                    // register that still has closings fails.
                    table.ForeignKey(
                        name: "FK_CashRegisterClosings_CashRegisters_CashRegisterId",
                        column: x => x.CashRegisterId,
                        principalTable: "CashRegisters",
                        principalColumn: "Id");
                });

            // PostgreSQL does not index foreign key columns by itself. This index is not unique,
            // so one register can have many closings, and nothing here keeps Number unique per
            // register.
            migrationBuilder.CreateIndex(
                name: "IX_CashRegisterClosings_CashRegisterId",
                table: "CashRegisterClosings",
                column: "CashRegisterId");
        }
    }
}
