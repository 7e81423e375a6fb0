/*
 * Adds e-invoice support to the Postgres schema: a non-null AcceptsEInvoices flag and a nullable
 * PeppolId on Partners, a nullable PeppolId on Companies, and a new EInvoicePayloads table that
 * keeps the raw payload bytes for a document along with its file name, hash and supplier details.
 * Down reverses Up, dropping the new table first and then the three added columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261128125053_AddEInvoiceCore")]
    public partial class AddEInvoiceCore : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The false default fills every existing Partners row, which lets a non-null column be
            // added to a table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "AcceptsEInvoices",
                table: "Partners",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Nullable with no length limit, so existing partners get NULL, unlike
            // SupplierPeppolId below, which is capped at 60 characters.
            migrationBuilder.AddColumn<string>(
                name: "PeppolId",
                table: "Partners",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "PeppolId",
                table: "Companies",
                type: "text",
                nullable: true);

            // Sha256 is sized to 64 characters, the length of a SHA-256 digest written as hex (32
            // bytes, two characters each).
            migrationBuilder.CreateTable(
                name: "EInvoicePayloads",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    DocumentId = table.Column<Guid>(type: "uuid", nullable: false),
                    FileName = table.Column<string>(type: "character varying(260)", maxLength: 260, nullable: false),
                    RootElement = table.Column<string>(type: "character varying(20)", maxLength: 20, nullable: false),
                    SupplierDocumentNumber = table.Column<string>(type: "character varying(100)", maxLength: 100, nullable: true),
                    SupplierPeppolId = table.Column<string>(type: "character varying(60)", maxLength: 60, nullable: true),
                    Sha256 = table.Column<string>(type: "character varying(64)", maxLength: 64, nullable: false),
                    Content = table.Column<byte[]>(type: "bytea", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    CompanyId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EInvoicePayloads", x => x.Id);
                    // Cascade means deleting a Documents row also deletes its payload rows.
                    table.ForeignKey(
                        name: "FK_EInvoicePayloads_Documents_DocumentId",
                        column: x => x.DocumentId,
                        principalTable: "Documents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unique, so each company can store at most one payload per document; a second insert
            // for the same pair fails.
            migrationBuilder.CreateIndex(
                name: "IX_EInvoicePayloads_CompanyId_DocumentId",
                table: "EInvoicePayloads",
                columns: new[] { "CompanyId", "DocumentId" },
                unique: true);

            // Not unique, so the same hash can appear more than once within a company; the index
            // serves lookups by company and hash.
            migrationBuilder.CreateIndex(
                name: "IX_EInvoicePayloads_CompanyId_Sha256",
                table: "EInvoicePayloads",
                columns: new[] { "CompanyId", "Sha256" });

            // The composite index above leads with CompanyId, so this separate index serves
            // lookups and the foreign key by DocumentId alone.
            migrationBuilder.CreateIndex(
                name: "IX_EInvoicePayloads_DocumentId",
                table: "EInvoicePayloads",
                column: "DocumentId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its indexes and its foreign key to Documents.
            migrationBuilder.DropTable(
                name: "EInvoicePayloads");

            // Dropping these columns discards the stored flags and Peppol ids, so rolling back
            // loses that data.
            migrationBuilder.DropColumn(
                name: "AcceptsEInvoices",
                table: "Partners");

            migrationBuilder.DropColumn(
                name: "PeppolId",
                table: "Partners");

            migrationBuilder.DropColumn(
                name: "PeppolId",
                table: "Companies");
        }
    }
}
