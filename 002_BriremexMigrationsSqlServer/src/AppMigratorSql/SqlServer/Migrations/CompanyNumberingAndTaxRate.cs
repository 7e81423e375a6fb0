using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.SqlServer.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261014094342_CompanyNumberingAndTaxRate")]
    public partial class CompanyNumberingAndTaxRate : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
