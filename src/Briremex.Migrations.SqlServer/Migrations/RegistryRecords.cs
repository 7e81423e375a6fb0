/*
 * Creates, or with Down removes, the SQL Server table for registry records. Up builds the columns
 * and primary key, links DocumentId and PartnerId to the Documents and Partners tables, then adds
 * the indexes once the table exists.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.SqlServer.Migrations;

public partial class RegistryRecords : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the table also removes its key, foreign keys and indexes, so Down needs no
        // separate drop calls; all stored rows are lost.
        migrationBuilder.DropTable(
            name: "RegistryRecords");
    }

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // DeliveryMethod, Direction and Status are stored as plain ints, and the two dates use the
        // date type with no time part; columns marked nullable: true are optional.
        migrationBuilder.CreateTable(
            name: "RegistryRecords",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                AssignedTo = table.Column<string>(type: "nvarchar(max)", nullable: true),
                CounterpartyName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                DeliveryMethod = table.Column<int>(type: "int", nullable: false),
                Direction = table.Column<int>(type: "int", nullable: false),
                DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                ForeignNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Number = table.Column<string>(type: "nvarchar(max)", nullable: false),
                PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                RegisteredAt = table.Column<DateOnly>(type: "date", nullable: false),
                RegistryMark = table.Column<string>(type: "nvarchar(max)", nullable: true),
                ResolvedAt = table.Column<DateOnly>(type: "date", nullable: true),
                RetentionYears = table.Column<int>(type: "int", nullable: true),
                Sequence = table.Column<int>(type: "int", nullable: false),
                Status = table.Column<int>(type: "int", nullable: false),
                Subject = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ValueMark = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Year = table.Column<int>(type: "int", nullable: false),
                CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                // Id has no default value in this migration, so every insert must supply its own
                // Guid.
                table.PrimaryKey("PK_RegistryRecords", x => x.Id);
                // Deleting a document keeps its registry records but sets their DocumentId to
                // null, which works only because that column is nullable.
                table.ForeignKey(
                    name: "FK_RegistryRecords_Documents_DocumentId",
                    column: x => x.DocumentId,
                    principalTable: "Documents",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
                // Deleting a partner keeps its registry records and sets PartnerId to null in the
                // same way.
                table.ForeignKey(
                    name: "FK_RegistryRecords_Partners_PartnerId",
                    column: x => x.PartnerId,
                    principalTable: "Partners",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
            });

        // Within one company and year each Sequence may appear once: a second row with Sequence 7
        // for that company and year fails, but Sequence 7 in the next year is accepted.
        migrationBuilder.CreateIndex(
            name: "IX_RegistryRecords_CompanyId_Year_Sequence",
            table: "RegistryRecords",
            columns: new[] { "CompanyId", "Year", "Sequence" },
            unique: true);

        // This index speeds lookups by document and the null updates run when a document is
        // deleted.
        migrationBuilder.CreateIndex(
            name: "IX_RegistryRecords_DocumentId",
            table: "RegistryRecords",
            column: "DocumentId");

        // This index does the same for partner lookups and partner deletes.
        migrationBuilder.CreateIndex(
            name: "IX_RegistryRecords_PartnerId",
            table: "RegistryRecords",
            column: "PartnerId");
    }
}
