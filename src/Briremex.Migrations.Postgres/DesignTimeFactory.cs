/*
 * Builds an AppDbContext for EF Core design-time tools, configuring options through
 * DbProviders.Configure with the Postgres provider name and a fixed local connection string, and
 * passing a company context that returns constant ids.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Migrations.Postgres;

public class DesignTimeFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    public AppDbContext CreateDbContext(string[] args)
    {
        var opts = new DbContextOptionsBuilder<AppDbContext>();
        DbProviders.Configure(opts, "Postgres", "Host=localhost;Database=design;Username=design;Password=design", false, null)
;
        return new AppDbContext(opts.Options, new DesignCompanyContext(), null, null);
    }
}

/// <summary>
/// Both members return Guid.Empty directly, so RequireCompany never throws here.
/// </summary>
internal sealed class DesignCompanyContext : ICompanyContext
{
    public Guid CompanyId => Guid.Empty;
    public Guid RequireCompany() => Guid.Empty;
}
