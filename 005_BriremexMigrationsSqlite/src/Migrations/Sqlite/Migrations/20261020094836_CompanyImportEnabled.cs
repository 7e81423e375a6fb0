using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Briremex.Api.Data;

#nullable disable

namespace Briremex.Migrations.Sqlite.Migrations
{
    [DbContext(typeof(AppDbContext))]
    [Migration("20261020094836_CompanyImportEnabled")]
    public partial class CompanyImportEnabled : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(@"
ALTER TABLE companies ADD COLUMN is_import_enabled INTEGER NOT NULL DEFAULT 0;
");
            migrationBuilder.Sql(@"
UPDATE companies SET is_import_enabled = 1 WHERE id = 1;
");
        }
    }
}
