/*
 * Gives EF Core design-time tools an AppDbContext configured for SQLite with a file-based
 * connection string, paired with a company context whose two members each return a fixed Guid.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Migrations.Sqlite;

public class DesignTimeFactory : IDesignTimeDbContextFactory<AppDbContext>
{
  public AppDbContext CreateDbContext(string[] args)
  {
    var options = new DbContextOptionsBuilder<AppDbContext>();
    // The provider is selected through the shared DbProviders helper by the name "Sqlite" rather
    // than configured directly in this factory.
    DbProviders.Configure(options, "Sqlite", "Data Source=design.db", false);
    return new AppDbContext(options.Options, new DesignCompanyContext());
  }
}

internal sealed class DesignCompanyContext : ICompanyContext
{
  public Guid CompanyId => Guid.Empty;
  public Guid RequireCompany() => Guid.Empty;
}
