#nullable disable
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Briremex.Migrations.Sqlite.Migrations
{
    public partial class CompanyNumberingAndTaxRate : Migration
    {
    }
}
