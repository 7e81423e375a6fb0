using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Migrations.SqlServer;

/// <summary>
/// EF Tools expect an <see cref="IDesignTimeDbContextFactory{TContext}"/> when the host
/// project does not expose <c>BuildWebHost</c> or <c>CreateHostBuilder</c>. This factory
/// always configures the SQL Server provider with a fixed local design-time connection string.
/// </summary>
public class DesignTimeFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    public AppDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();
        // The provider and connection string are fixed and args are ignored, so migrations
        // generated here always target SQL Server.
        DbProviders.Configure(
            optionsBuilder,
            "SqlServer",
            "Server=(local);Database=briremex-design;Trusted_Connection=True;TrustServerCertificate=True");

        return new AppDbContext(optionsBuilder.Options, new DesignCompanyContext());
    }
}

/// <summary>
/// AppDbContext requires an ICompanyContext, and design-time tooling runs outside any request, so
/// this class supplies one.
/// </summary>
internal sealed class DesignCompanyContext : ICompanyContext
{
    public Guid CompanyId => Guid.Empty;

    public Guid RequireCompany() => Guid.Empty;
}
