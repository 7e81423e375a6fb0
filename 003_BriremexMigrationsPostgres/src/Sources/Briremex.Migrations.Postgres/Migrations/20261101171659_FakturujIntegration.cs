using Microsoft.EntityFrameworkCore.Migrations;

namespace Briremex.Migrations.Postgres.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContextAttribute(typeof(Briremex.Api.Data.AppDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.MigrationAttribute("20261101171659_FakturujIntegration")]
    public partial class FakturujIntegration : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
    }
}
