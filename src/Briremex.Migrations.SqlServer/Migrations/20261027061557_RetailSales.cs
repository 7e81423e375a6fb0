/*
 * Adds a SQL Server table of retail sales and removes it again. Up creates the table with its
 * columns and a primary key on Id. It links seven referencing columns to tables that must already
 * exist when it runs, then indexes each of those columns on its own. Down drops the table, which
 * removes its keys and indexes with it. CompanyId gets neither a foreign key nor an index here.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    public partial class RetailSales : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping only this table is enough to undo Up, because it is the referencing side of
            // every link. The tables it points to keep their rows.
            migrationBuilder.DropTable(
                name: "RetailSales");
        }

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each decimal(18,4) column holds at most 14 digits before the point and 4 after. For
            // example, 12.34567 is stored as 12.3457. The only non-nullable links are Id and
            // CashRegisterId, so every other link may be left empty.
            migrationBuilder.CreateTable(
                name: "RetailSales",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    CashRegisterId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Change = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Date = table.Column<DateOnly>(type: "date", nullable: false),
                    DiscountPercent = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    DocumentId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    EkasaReceiptId = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    EkasaRegisterId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    LineCount = table.Column<int>(type: "int", nullable: false),
                    Note = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Number = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    PartnerId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    PartnerName = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PaymentKind = table.Column<int>(type: "int", nullable: false),
                    PriceLevelId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    Received = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    Rounding = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    SoldAt = table.Column<DateTime>(type: "datetime2", nullable: false),
                    SoldBy = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    StockMovementId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    StockMovementNumber = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    TotalGross = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    TotalNet = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    TotalVat = table.Column<decimal>(type: "decimal(18,4)", precision: 18, scale: 4, nullable: false),
                    WarehouseId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                    CompanyId = table.Column<Guid>(type: "uniqueidentifier", nullable: false)
                },
                constraints: table =>
                {
                    // Id is a uniqueidentifier with no default, so each insert must supply the
                    // value itself.
                    table.PrimaryKey("PK_RetailSales", x => x.Id);
                    // No delete action is given, so the default ReferentialAction.NoAction
                    // applies. A cash register cannot be deleted while any sale still refers to
                    // it. This suits the column, which is non-nullable and could not be set to
                    // null anyway.
                    table.ForeignKey(
                        name: "FK_RetailSales_CashRegisters_CashRegisterId",
                        column: x => x.CashRegisterId,
                        principalTable: "CashRegisters",
                        principalColumn: "Id");
                    // When the linked document is deleted, the sale stays and DocumentId becomes
                    // null. SetNull works here only because the column was declared nullable
                    // above.
                    table.ForeignKey(
                        name: "FK_RetailSales_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // SetNull keeps the sale when its register row is deleted. EkasaReceiptId is a
                    // plain text column with no link, so it keeps its value in that case.
                    table.ForeignKey(
                        name: "FK_RetailSales_EkasaRegisters_EkasaRegisterId",
                        column: x => x.EkasaRegisterId,
                        principalTable: "EkasaRegisters",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // Deleting a partner clears PartnerId but leaves the PartnerName text, so the
                    // sale still shows the name.
                    table.ForeignKey(
                        name: "FK_RetailSales_Partners_PartnerId",
                        column: x => x.PartnerId,
                        principalTable: "Partners",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // No delete action is given, so the default NoAction applies. A price level
                    // that any sale uses cannot be deleted, even though PriceLevelId is nullable.
                    table.ForeignKey(
                        name: "FK_RetailSales_PriceLevels_PriceLevelId",
                        column: x => x.PriceLevelId,
                        principalTable: "PriceLevels",
                        principalColumn: "Id");
                    // Deleting the stock movement clears StockMovementId but keeps
                    // StockMovementNumber as text on the sale.
                    table.ForeignKey(
                        name: "FK_RetailSales_StockMovements_StockMovementId",
                        column: x => x.StockMovementId,
                        principalTable: "StockMovements",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                    // NoAction applies by default, so a warehouse that any sale refers to cannot
                    // be deleted.
                    table.ForeignKey(
                        name: "FK_RetailSales_Warehouses_WarehouseId",
                        column: x => x.WarehouseId,
                        principalTable: "Warehouses",
                        principalColumn: "Id");
                });

            // These indexes must come after CreateTable because they name its columns. SQL Server
            // does not index foreign key columns on its own. Each index speeds up the per-row
            // check that runs when a referenced row is deleted, as well as lookups of sales by
            // that column.
            migrationBuilder.CreateIndex(
                name: "IX_RetailSales_CashRegisterId",
                table: "RetailSales",
                column: "CashRegisterId");

            migrationBuilder.CreateIndex(
                name: "IX_RetailSales_DocumentId",
                table: "RetailSales",
                column: "DocumentId");

            migrationBuilder.CreateIndex(
                name: "IX_RetailSales_EkasaRegisterId",
                table: "RetailSales",
                column: "EkasaRegisterId");

            migrationBuilder.CreateIndex(
                name: "IX_RetailSales_PartnerId",
                table: "RetailSales",
                column: "PartnerId");

            migrationBuilder.CreateIndex(
                name: "IX_RetailSales_PriceLevelId",
                table: "RetailSales",
                column: "PriceLevelId");

            migrationBuilder.CreateIndex(
                name: "IX_RetailSales_StockMovementId",
                table: "RetailSales",
                column: "StockMovementId");

            // This is the last of the seven single-column indexes, one for each foreign key
            // column.
            migrationBuilder.CreateIndex(
                name: "IX_RetailSales_WarehouseId",
                table: "RetailSales",
                column: "WarehouseId");
        }
    }
}
