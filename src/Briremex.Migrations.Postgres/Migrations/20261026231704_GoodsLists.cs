/*
 * Entity Framework Core migration that adds a goods-list header table and its line table on
 * PostgreSQL, along with their foreign keys and indexes. Up creates the header table before the
 * line table because the lines reference it. Down drops them in the reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Migration("20261026231704_GoodsLists")]
    public partial class GoodsLists : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each list stores both a reference id and a text column for partner and invoice.
            // Money totals use numeric(18,4), which allows 14 integer digits and 4 decimals, for
            // example 12345.6789. The timestamp columns store values with no time zone or offset.
            // CompanyId gets no foreign key here; it is constrained only by the unique index
            // created below.
            migrationBuilder.CreateTable(
                name: "GoodsLists",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    InvoiceId = table.Column<Guid>(type: "uuid", nullable: true),
                    InvoiceNumber = table.Column<string>(type: "text", nullable: true),
                    Note = table.Column<string>(type: "text", nullable: true),
                    Number = table.Column<string>(type: "text", nullable: false),
                    PartnerId = table.Column<Guid>(type: "uuid", nullable: false),
                    PartnerName = table.Column<string>(type: "text", nullable: false),
                    PeriodFrom = table.Column<DateOnly>(type: "date", nullable: true),
                    PeriodTo = table.Column<DateOnly>(type: "date", nullable: true),
                    Sequence = table.Column<int>(type: "integer", nullable: false),
                    Status = table.Column<int>(type: "integer", nullable: false),
                    TotalGross = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    TotalNet = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    TotalVat = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    Transport = table.Column<string>(type: "text", nullable: true),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    Year = table.Column<int>(type: "integer", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // Id is a non-null uuid and is the only key. The Number column is not unique
                    // at the database level.
                    table.PrimaryKey("PK_GoodsLists", x => x.Id);
                    // Deleting the referenced Documents row sets InvoiceId to NULL and keeps the
                    // list. InvoiceNumber is a separate column and keeps its text.
                    table.ForeignKey(
                        name: "FK_GoodsLists_Documents_InvoiceId",
                        column: x => x.InvoiceId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // No onDelete is given, so the constraint is created with no action.
                    // PostgreSQL then rejects deleting a Partners row while any list still points
                    // at it.
                    table.ForeignKey(
                        name: "FK_GoodsLists_Partners_PartnerId",
                        column: x => x.PartnerId,
                        principalTable: "Partners",
                        principalColumn: "Id");
                });

            // Each line holds its own Net, Vat and Gross amounts next to Quantity, UnitPrice and
            // the VAT rate. All of these use the same numeric(18,4) precision as the header
            // totals.
            migrationBuilder.CreateTable(
                name: "GoodsListLines",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    DeliveryNoteId = table.Column<Guid>(type: "uuid", nullable: true),
                    DeliveryNoteNumber = table.Column<string>(type: "text", nullable: true),
                    Description = table.Column<string>(type: "text", nullable: false),
                    GoodsListId = table.Column<Guid>(type: "uuid", nullable: false),
                    Gross = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    LineNo = table.Column<int>(type: "integer", nullable: false),
                    Net = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    Quantity = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    ServiceId = table.Column<Guid>(type: "uuid", nullable: true),
                    StockItemId = table.Column<Guid>(type: "uuid", nullable: true),
                    Unit = table.Column<string>(type: "text", nullable: false),
                    UnitPrice = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    Vat = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    VatRate = table.Column<decimal>(type: "numeric(18,4)", precision: 18, scale: 4, nullable: false),
                    VatRateCode = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    // The line's primary key is independent of GoodsListId. Line order lives only
                    // in LineNo, which has no uniqueness constraint.
                    table.PrimaryKey("PK_GoodsListLines", x => x.Id);
                    // Removing the referenced delivery-note document clears DeliveryNoteId.
                    // DeliveryNoteNumber keeps its text.
                    table.ForeignKey(
                        name: "FK_GoodsListLines_Documents_DeliveryNoteId",
                        column: x => x.DeliveryNoteId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Cascade means deleting a GoodsLists row also deletes all of its lines in the
                    // same statement.
                    table.ForeignKey(
                        name: "FK_GoodsListLines_GoodsLists_GoodsListId",
                        column: x => x.GoodsListId,
                        principalTable: "GoodsLists",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a ServiceItems row clears ServiceId on the lines that reference it.
                    table.ForeignKey(
                        name: "FK_GoodsListLines_ServiceItems_ServiceId",
                        column: x => x.ServiceId,
                        principalTable: "ServiceItems",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // With no onDelete, this uses no action: a StockItems row cannot be deleted
                    // while any line references it.
                    table.ForeignKey(
                        name: "FK_GoodsListLines_StockItems_StockItemId",
                        column: x => x.StockItemId,
                        principalTable: "StockItems",
                        principalColumn: "Id");
                });

            // PostgreSQL does not index referencing columns automatically. These indexes support
            // joins and the lookups the foreign-key checks run when principal rows are deleted or
            // updated.
            migrationBuilder.CreateIndex(
                name: "IX_GoodsListLines_DeliveryNoteId",
                table: "GoodsListLines",
                column: "DeliveryNoteId");

            migrationBuilder.CreateIndex(
                name: "IX_GoodsListLines_GoodsListId",
                table: "GoodsListLines",
                column: "GoodsListId");

            migrationBuilder.CreateIndex(
                name: "IX_GoodsListLines_ServiceId",
                table: "GoodsListLines",
                column: "ServiceId");

            migrationBuilder.CreateIndex(
                name: "IX_GoodsListLines_StockItemId",
                table: "GoodsListLines",
                column: "StockItemId");

            // A given company and year may use each Sequence value once. Inserting (company C,
            // 2026, 5) a second time fails, while (C, 2027, 5) is accepted.
            migrationBuilder.CreateIndex(
                name: "IX_GoodsLists_CompanyId_Year_Sequence",
                table: "GoodsLists",
                columns: new[] { "CompanyId", "Year", "Sequence" },
                unique: true);

            // Supports finding lists by invoice and the SET NULL update when a document is
            // deleted.
            migrationBuilder.CreateIndex(
                name: "IX_GoodsLists_InvoiceId",
                table: "GoodsLists",
                column: "InvoiceId");

            // Supports finding lists by partner and the check that blocks partner deletion.
            migrationBuilder.CreateIndex(
                name: "IX_GoodsLists_PartnerId",
                table: "GoodsLists",
                column: "PartnerId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Lines must go first because their foreign key depends on GoodsLists. Dropping the
            // header table first would fail on that dependent constraint.
            migrationBuilder.DropTable(
                name: "GoodsListLines");

            // Dropping the table also removes its indexes and foreign keys, so they need no
            // separate drop calls.
            migrationBuilder.DropTable(
                name: "GoodsLists");
        }
    }
}
