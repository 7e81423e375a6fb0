/*
 * Adds the job-order schema to the SQLite database: Up creates a JobOrders header table and a
 * JobOrderLines table whose rows hang off it, plus indexes on every foreign-key column and a
 * per-company numbering key, and Down removes both tables again. Headers link to a partner and
 * optionally to two rows in Documents, and lines link optionally to a service item or a stock
 * item. The creation and drop order follows those references, so the parent table always exists
 * while child rows point at it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations;

/// <summary>SQLite migration for job orders and their lines.</summary>
[DbContext(typeof(Briremex.Api.Data.AppDbContext))]
[Migration("20261027001454_JobOrders")]
public partial class JobOrders : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Lines are dropped first because they hold the foreign key to JobOrders; dropping the
        // parent first would leave that constraint pointing at a missing table.
        migrationBuilder.DropTable(name: "JobOrderLines");

        migrationBuilder.DropTable(name: "JobOrders");
    }

    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // JobOrders is created before JobOrderLines so the lines' foreign key has an existing
        // principal table. In SQLite, Guid, DateOnly, DateTime and decimal values are all stored
        // as TEXT, so the precision and scale given on money columns are model metadata rather
        // than limits SQLite enforces.
        migrationBuilder.CreateTable(
            name: "JobOrders",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                CashDocumentId = table.Column<Guid>(type: "TEXT", nullable: true),
                CompletedAt = table.Column<DateOnly>(type: "TEXT", nullable: true),
                ContactName = table.Column<string>(type: "TEXT", nullable: true),
                ContactPhone = table.Column<string>(type: "TEXT", nullable: true),
                CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                Defect = table.Column<string>(type: "TEXT", nullable: false),
                EstimatedPrice = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: true),
                InvoiceId = table.Column<Guid>(type: "TEXT", nullable: true),
                InvoiceNumber = table.Column<string>(type: "TEXT", nullable: true),
                IssuedAt = table.Column<DateOnly>(type: "TEXT", nullable: true),
                Note = table.Column<string>(type: "TEXT", nullable: true),
                Number = table.Column<string>(type: "TEXT", nullable: false),
                PartnerId = table.Column<Guid>(type: "TEXT", nullable: false),
                PartnerName = table.Column<string>(type: "TEXT", nullable: false),
                PromisedAt = table.Column<DateOnly>(type: "TEXT", nullable: true),
                ReceivedAt = table.Column<DateOnly>(type: "TEXT", nullable: false),
                Resolution = table.Column<string>(type: "TEXT", nullable: true),
                Sequence = table.Column<int>(type: "INTEGER", nullable: false),
                SerialNumber = table.Column<string>(type: "TEXT", nullable: true),
                Status = table.Column<int>(type: "INTEGER", nullable: false),
                SubjectDescription = table.Column<string>(type: "TEXT", nullable: false),
                TotalGross = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                TotalNet = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                TotalVat = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                Year = table.Column<int>(type: "INTEGER", nullable: false),
                CompanyId = table.Column<Guid>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_JobOrders", x => x.Id);
                // SetNull keeps the job order when its cash document is deleted and only clears
                // the link.
                table.ForeignKey(
                    name: "FK_JobOrders_Documents_CashDocumentId",
                    column: x => x.CashDocumentId,
                    principalTable: "Documents",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
                // Deleting the invoice document clears InvoiceId but leaves the separately stored
                // InvoiceNumber text untouched.
                table.ForeignKey(
                    name: "FK_JobOrders_Documents_InvoiceId",
                    column: x => x.InvoiceId,
                    principalTable: "Documents",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
                // No onDelete is given, so the builder's default action applies and deleting a
                // partner is neither cascaded to nor nulled in its job orders; PartnerName keeps
                // its own copy of the name.
                table.ForeignKey(
                    name: "FK_JobOrders_Partners_PartnerId",
                    column: x => x.PartnerId,
                    principalTable: "Partners",
                    principalColumn: "Id");
            });

        migrationBuilder.CreateTable(
            name: "JobOrderLines",
            columns: table => new
            {
                Id = table.Column<Guid>(type: "TEXT", nullable: false),
                Description = table.Column<string>(type: "TEXT", nullable: false),
                Gross = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                JobOrderId = table.Column<Guid>(type: "TEXT", nullable: false),
                Kind = table.Column<int>(type: "INTEGER", nullable: false),
                LineNo = table.Column<int>(type: "INTEGER", nullable: false),
                Net = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                Quantity = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                ServiceId = table.Column<Guid>(type: "TEXT", nullable: true),
                StockItemId = table.Column<Guid>(type: "TEXT", nullable: true),
                Unit = table.Column<string>(type: "TEXT", nullable: false),
                UnitPrice = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                Vat = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                VatRate = table.Column<decimal>(type: "TEXT", precision: 18, scale: 4, nullable: false),
                VatRateCode = table.Column<string>(type: "TEXT", nullable: false)
            },
            constraints: table =>
            {
                table.PrimaryKey("PK_JobOrderLines", x => x.Id);
                // Cascade means deleting a job order also deletes all of its lines.
                table.ForeignKey(
                    name: "FK_JobOrderLines_JobOrders_JobOrderId",
                    column: x => x.JobOrderId,
                    principalTable: "JobOrders",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.Cascade);
                // Removing a service item keeps the lines that used it and only clears ServiceId,
                // while Description, prices and VAT stay on the line.
                table.ForeignKey(
                    name: "FK_JobOrderLines_ServiceItems_ServiceId",
                    column: x => x.ServiceId,
                    principalTable: "ServiceItems",
                    principalColumn: "Id",
                    onDelete: ReferentialAction.SetNull);
                // Like the partner key, this uses the default action, so a referenced stock item
                // is not removed together with its lines or unlinked from them.
                table.ForeignKey(
                    name: "FK_JobOrderLines_StockItems_StockItemId",
                    column: x => x.StockItemId,
                    principalTable: "StockItems",
                    principalColumn: "Id");
            });

        // SQLite does not index foreign-key columns by itself, so each foreign-key column gets an
        // explicit index here, which serves both loading an order's lines and the cascade lookup
        // on delete.
        migrationBuilder.CreateIndex(
            name: "IX_JobOrderLines_JobOrderId",
            table: "JobOrderLines",
            column: "JobOrderId");

        migrationBuilder.CreateIndex(
            name: "IX_JobOrderLines_ServiceId",
            table: "JobOrderLines",
            column: "ServiceId");

        migrationBuilder.CreateIndex(
            name: "IX_JobOrderLines_StockItemId",
            table: "JobOrderLines",
            column: "StockItemId");

        migrationBuilder.CreateIndex(
            name: "IX_JobOrders_CashDocumentId",
            table: "JobOrders",
            column: "CashDocumentId");

        // This unique key allows each Sequence value only once per company and year. For example,
        // a company can have Sequence 5 in one Year and again in another Year, but a second row
        // with Sequence 5 in the same Year is rejected. CompanyId leads the key, so lookups by
        // company alone can also use this index.
        migrationBuilder.CreateIndex(
            name: "IX_JobOrders_CompanyId_Year_Sequence",
            table: "JobOrders",
            columns: new[] { "CompanyId", "Year", "Sequence" },
            unique: true);

        migrationBuilder.CreateIndex(
            name: "IX_JobOrders_InvoiceId",
            table: "JobOrders",
            column: "InvoiceId");

        // Indexes the partner link so that listing a partner's job orders and checking references
        // when a partner is deleted do not scan the whole table.
        migrationBuilder.CreateIndex(
            name: "IX_JobOrders_PartnerId",
            table: "JobOrders",
            column: "PartnerId");
    }
}
