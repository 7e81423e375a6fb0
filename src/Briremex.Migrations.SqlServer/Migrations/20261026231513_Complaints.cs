/*
 * Adds a Complaints table to the SQL Server schema as an Entity Framework Core migration, with Up
 * creating it and Down removing it. Up creates the table, its primary key and foreign keys to the
 * Documents, Partners and StockItems tables, which must already exist, then adds the indexes. Down
 * drops the table, which removes its indexes and constraints along with it. All four foreign-key
 * columns are nullable, and the partner name and document numbers are also kept as text beside
 * them.
 */
namespace Briremex.Migrations.SqlServer.Migrations;

using Microsoft.EntityFrameworkCore.Migrations;

public partial class Complaints: Migration {

	/// <summary>
	/// Reverses Up by dropping the whole table, so every complaint row is lost. No other table in
	/// this migration points at Complaints, so nothing blocks the drop.
	/// </summary>
	protected override void Down(MigrationBuilder migrationBuilder) {
		migrationBuilder.DropTable(
			name: "Complaints"
		);
	}

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Quantity is decimal(18,4), which allows 14 digits before the point and 4 after, so 12.5
        // is stored as 12.5000. Number is nvarchar(450) rather than max because SQL Server cannot
        // use a max column as an index key.
        migrationBuilder.CreateTable(
            name: "Complaints",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CreditNoteId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                CreditNoteNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                DeadlineAt = table.Column<DateOnly>(type: "date", nullable: false),
                ItemDescription = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Number = table.Column<string>(type: "nvarchar(450)", nullable: false),
                PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                PartnerName = table.Column<string>(type: "nvarchar(max)", nullable: false),
                Quantity = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                Reason = table.Column<string>(type: "nvarchar(max)", nullable: false),
                ReceivedAt = table.Column<DateOnly>(type: "date", nullable: false),
                Resolution = table.Column<int>(type: "int", nullable: true),
                ResolvedAt = table.Column<DateOnly>(type: "date", nullable: true),
                SourceDocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                SourceDocumentNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                Status = table.Column<int>(type: "int", nullable: false),
                StockItemId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_Complaints", x => x.Id);
                // SetNull clears CreditNoteId when the credit note document is deleted, and the
                // complaint row itself is kept.
                table.ForeignKey(
                    name: "FK_Complaints_Documents_CreditNoteId",
                    column: x => x.CreditNoteId,
                    principalTable: "Documents",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
                // No onDelete is given, so the default NoAction applies and SQL Server rejects
                // deleting a document while any complaint still references it as its source.
                table.ForeignKey(
                    name: "FK_Complaints_Documents_SourceDocumentId",
                    column: x => x.SourceDocumentId,
                    principalTable: "Documents",
                    principalColumn: "Id");
                // When a partner is deleted, PartnerId becomes null, but the required PartnerName
                // column still keeps the name on the complaint.
                table.ForeignKey(
                    name: "FK_Complaints_Partners_PartnerId",
                    column: x => x.PartnerId,
                    principalTable: "Partners",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
                // As with the source document, NoAction blocks deleting a stock item that
                // complaints still reference.
                table.ForeignKey(
                    name: "FK_Complaints_StockItems_StockItemId",
                    column: x => x.StockItemId,
                    principalTable: "StockItems",
                    principalColumn: "Id");
            });

        // Numbers must be unique within a company but may repeat across companies, for example the
        // same number under two different CompanyId values.
        migrationBuilder.CreateIndex(
            name: "IX_Complaints_CompanyId_Number",
            table: "Complaints",
            columns: new[] { "CompanyId", "Number" },
            unique: true);

        // These indexes on the foreign-key columns let joins, and the reference checks run when a
        // parent row is deleted, avoid scanning the whole table.
        migrationBuilder.CreateIndex(
            name: "IX_Complaints_CreditNoteId",
            table: "Complaints",
            column: "CreditNoteId");

        migrationBuilder.CreateIndex(
            name: "IX_Complaints_PartnerId",
            table: "Complaints",
            column: "PartnerId");

        migrationBuilder.CreateIndex(
            name: "IX_Complaints_SourceDocumentId",
            table: "Complaints",
            column: "SourceDocumentId");

        migrationBuilder.CreateIndex(
            name: "IX_Complaints_StockItemId",
            table: "Complaints",
            column: "StockItemId");
    }
}
