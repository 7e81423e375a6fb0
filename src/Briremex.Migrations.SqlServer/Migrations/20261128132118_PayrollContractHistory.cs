using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.SqlServer.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(Briremex.Api.Data.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20261128132118_PayrollContractHistory")]
    public partial class PayrollContractHistory : Migration
    {
        /// <inheritdoc />
        public PayrollContractHistory()
        {
        }
    }
}
