using Microsoft.EntityFrameworkCore.Migrations;
namespace Briremex.Migrations.SqlServer.Migrations
{
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(global::Briremex.Api.Data.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261128125114_CashRegisterClosings")]
    public partial class CashRegisterClosings : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        public CashRegisterClosings()
        {
        }
    }
}
