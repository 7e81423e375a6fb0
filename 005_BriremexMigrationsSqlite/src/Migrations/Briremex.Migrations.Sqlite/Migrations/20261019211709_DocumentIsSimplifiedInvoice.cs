using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

namespace Briremex.Migrations.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(AppDbContext))]
    [Migration("20261019211709_DocumentIsSimplifiedInvoice")]
    public partial class DocumentIsSimplifiedInvoice : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                "is_korekta",
                "tbl_Document",
                "is_simplified");

            migrationBuilder.Sql("""
                                 UPDATE tbl_Document
                                 SET is_simplified = CASE
                                     WHEN EXISTS(
                                         SELECT 1 FROM tbl_DocumentAttachment AS da
                                         WHERE da.document_id = tbl_Document.document_id
                                         LIMIT 1
                                     ) THEN 1
                                     ELSE 0
                                 END
                                 """);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.RenameColumn(
                "is_simplified",
                "tbl_Document",
                "is_korekta");
        }
    }
}
