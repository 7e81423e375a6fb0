using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Hard-deletes companies that have been in the trash for longer than 30 days. It runs inside the API
/// process on a timer (<c>Companies:PurgeEnabled</c>, <c>Companies:PurgeEveryHours</c>, default 6) and
/// hands each due company to CompanyData.PurgeAsync.
///
/// For one company: the due ones are first found *without* a tenant scope (the trash context), then each
/// company is read again inside its own scope and its age is checked once more – a restore that landed in
/// the meantime wins, the company simply stays.
/// </summary>
public sealed partial class CompanyPurgeJob : BackgroundService
{
    private readonly IServiceProvider sp;
    private readonly IConfiguration cfg;
    private readonly ILogger<CompanyPurgeJob> log;

    public CompanyPurgeJob(IServiceProvider sp, IConfiguration cfg, ILogger<CompanyPurgeJob> log)
    {
        this.sp = sp;
        this.cfg = cfg;
        this.log = log;
    }

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        // A missing setting counts as enabled; only an explicit false turns the job off.
        var enabled = cfg.GetValue<bool?>("Companies:PurgeEnabled") ?? true;
        if (!enabled)
        {
            log.LogInformation("Company purge job is off (Companies:PurgeEnabled = false)");
            return;
        }
        // The interval is clamped to at least one hour: 0 or a negative value gives 1 hour, and no
        // setting gives 6.
        var every = TimeSpan.FromHours(Math.Max(1, cfg.GetValue<int?>("Companies:PurgeEveryHours") ?? 6));
        // The first pass waits one minute after start. Cancellation during that wait ends the job
        // without any pass.
        try { await Task.Delay(TimeSpan.FromMinutes(1), ct); }
        catch (OperationCanceledException) { return; }

        while (!ct.IsCancellationRequested)
        {
            // RunOnceAsync logs its own failures and returns, so one failed pass does not end the
            // loop.
            await RunOnceAsync(ct);
            try { await Task.Delay(every, ct); }
            catch (OperationCanceledException) { break; }
        }
    }

    /// <summary>One purge pass. A failed pass is logged and the next tick tries again; only cancellation is rethrown.</summary>
    public async Task<List<PurgedCompany>> RunOnceAsync(CancellationToken ct)
    {
        try
        {
            // One instance per database: this job deletes.
            await using var single = await InstanceLock.TryAcquireAsync(sp.GetRequiredService<IServiceScopeFactory>(), InstanceLock.CompanyPurge, ct);
            // A null lock means another instance holds it; this pass does nothing and returns an
            // empty list.
            if (single == null)
            {
                log.LogInformation("Company purge: another instance is running it right now – this run is skipped");
                return new List<PurgedCompany>();
            }
            using var scope = sp.CreateScope();
            var options = scope.ServiceProvider.GetRequiredService<DbContextOptions<AppDbContext>>();
            // The per-company contexts run under JobCompanyScope – see the delegate below.
            var purged = await PurgeDueAsync(id => new AppDbContext(options, new JobCompanyScope(id)), DateTime.UtcNow, ct);
            foreach (var company in purged)
                log.LogWarning(
                    "Company {Id} purged {Days} days after it was marked for deletion (details in the audit row Purged)",
                    company.Id, 30);
            return purged;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            log.LogError(ex, "Company purge failed");
            return new List<PurgedCompany>();
        }
    }

    /// <summary>
    /// One pass over all soft-deleted companies. <paramref name="open"/> opens a context scoped to the given
    /// company only: null for the search of overdue ones (trash context – query filters off) and the
    /// company id for the per-company purge.
    /// </summary>
    public static async Task<List<PurgedCompany>> PurgeDueAsync(Func<Guid?, AppDbContext> open, DateTime now,
        CancellationToken ct = default)
    {
        // With now on day 40 the limit is day 10, so a company deleted on day 10 or earlier is
        // due.
        var limit = now.AddDays(-30);

        List<Guid> due;
        await using (var search = open(null))
        {
            // Demo companies are never purged. The oldest deletions come first.
            due = await search.Companies.IgnoreQueryFilters()
                .Where(c => c.DeletedAt != null && c.DeletedAt <= limit && !c.IsDemo)
                .OrderBy(c => c.DeletedAt)
                .Select(c => c.Id)
                .ToListAsync(ct);
        }

        var purged = new List<PurgedCompany>();
        foreach (var id in due)
        {
            await using var db = open(id);

            // Re-read with the fresh deleted-at: a restore may have landed in the meantime.
            // Filters off: a soft-deleted company is invisible to the normal tenant scope.
            var company = await db.Companies.IgnoreQueryFilters().AsNoTracking()
                .FirstOrDefaultAsync(c => c.Id == id, ct);
            // This skips a company that is gone, restored (DeletedAt null), or deleted again after
            // the limit.
            if (company?.DeletedAt is null || company.DeletedAt > limit)
                continue;
            await CompanyData.PurgeAsync(db, company, now);
            // DeletedAt and the other fields come from the untracked copy read before the purge.
            purged.Add(new PurgedCompany(company.Id, company.Name, company.Ico, company.DeletedAt!.Value, company.DeletedBy));
        }
        return purged;
    }
}
