/*
 * Adds an EkasaRegisters table scoped per company and links Documents rows to it through four new
 * nullable columns. Up adds the Documents columns first, then creates the table, then the indexes,
 * and adds the Documents foreign key last, once both the column and the principal table exist.
 * Down undoes these steps, dropping that foreign key before the table it points at. Because each
 * new Documents column is nullable, existing rows need no default values.
 */
#nullable disable

using System;
using Briremex.Api.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261027011803_EkasaRegisters")]
    public partial class EkasaRegisters : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // EkasaPaidBy is a plain integer column, and nothing in this migration limits which
            // values it may hold.
            migrationBuilder.AddColumn<int>(
                name: "EkasaPaidBy",
                table: "Documents",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "EkasaReceiptId",
                table: "Documents",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "EkasaRegisterId",
                table: "Documents",
                type: "uuid",
                nullable: true);

            // This column stores no time zone offset, so a value carries no record of the zone it
            // was written in.
            migrationBuilder.AddColumn<DateTime>(
                name: "EkasaSentAt",
                table: "Documents",
                type: "timestamp without time zone",
                nullable: true);

            // Only CashRegisterId gets a foreign key in this table; CompanyId is not constrained
            // here.
            migrationBuilder.CreateTable(
                name: "EkasaRegisters",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Code = table.Column<string>(type: "text", nullable: false),
                    CashRegisterId = table.Column<Guid>(type: "uuid", nullable: true),
                    Name = table.Column<string>(type: "text", nullable: false),
                    IsActive = table.Column<bool>(type: "boolean", nullable: false),
                    Kind = table.Column<int>(type: "integer", nullable: false),
                    Location = table.Column<string>(type: "text", nullable: true),
                    Note = table.Column<string>(type: "text", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EkasaRegisters", x => x.Id);
                    // Deleting a cash register sets CashRegisterId to null in the registers that
                    // point at it, and those registers are kept.
                    table.ForeignKey(
                        name: "FK_EkasaRegisters_CashRegisters_CashRegisterId",
                        column: x => x.CashRegisterId,
                        principalTable: "CashRegisters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // The index leads with CompanyId, so it can also serve queries that filter on company
            // alone.
            migrationBuilder.CreateIndex(
                name: "IX_Documents_CompanyId_EkasaRegisterId",
                table: "Documents",
                columns: new[] { "CompanyId", "EkasaRegisterId" });

            migrationBuilder.CreateIndex(
                name: "IX_Documents_EkasaRegisterId",
                table: "Documents",
                column: "EkasaRegisterId");

            migrationBuilder.CreateIndex(
                name: "IX_EkasaRegisters_CashRegisterId",
                table: "EkasaRegisters",
                column: "CashRegisterId");

            // A Code may repeat across companies but not within one. For example, rows (company A,
            // "K1") and (company B, "K1") can coexist, but a second (company A, "K1") is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_EkasaRegisters_CompanyId_Code",
                table: "EkasaRegisters",
                columns: new[] { "CompanyId", "Code" },
                unique: true);

            // No onDelete is given, so the default NoAction applies, and a register still
            // referenced by a document cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_Documents_EkasaRegisters_EkasaRegisterId",
                table: "Documents",
                column: "EkasaRegisterId",
                principalTable: "EkasaRegisters",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This foreign key must go before DropTable, because it references the table being
            // dropped.
            migrationBuilder.DropForeignKey(
                name: "FK_Documents_EkasaRegisters_EkasaRegisterId",
                table: "Documents");

            // Dropping the table also removes its own indexes and its foreign key to
            // CashRegisters.
            migrationBuilder.DropTable(
                name: "EkasaRegisters");

            migrationBuilder.DropIndex(
                name: "IX_Documents_CompanyId_EkasaRegisterId",
                table: "Documents");

            migrationBuilder.DropIndex(
                name: "IX_Documents_EkasaRegisterId",
                table: "Documents");

            // Dropping the columns discards any values stored in them, and Up does not bring those
            // values back.
            migrationBuilder.DropColumn(
                name: "EkasaPaidBy",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "EkasaReceiptId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "EkasaRegisterId",
                table: "Documents");

            migrationBuilder.DropColumn(
                name: "EkasaSentAt",
                table: "Documents");
        }
    }
}
