using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Briremex.Api.Features.Documents;


namespace Briremex.Api.Features.Demo;

/// <summary>
/// Seeder pre demo účty: pre kazdy definovany tenant vytvori organizaciu,
/// admin uzivatela a ukazkove firmy s datami.
/// </summary>
public static class DemoAccountsSeeder
{
    /// <summary>
    /// One-slot semaphore that lets only one ensure or reset run at a time in this process; the
    /// instance lock taken in HoldAsync does the same across instances. Both public entry points
    /// wait on it before their try block, and ReleaseAsync frees it in their finally.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    /// <summary>Stav poslednej udrzbovej ulohy, ktory zobrazuje admin rozhranie.</summary>
    public static DemoAccountsStatus Status { get; } = new();

    /// <summary>
    /// Dobuduje chybajuce alebo neuplne demo ucty a vrati ich pocet. Vsetky udrzbove
    /// ulohy sa striedaju cez jeden semafor a zamok instancie; priebeh sa zapisuje do <paramref name="log"/>.
    /// </summary>
    public static async Task<int> EnsureAsync(IServiceScopeFactory scopes, ILogger log,
        CancellationToken ct = default)
    {
        // Counts tenants found missing or half-built, not every tenant visited. For example, with
        // three tenants where only one lacks its organization row, the method returns 1.
        var created = 0;
        // The wait sits outside the try block. If it is cancelled, the finally never runs and Gate
        // is not released for a slot that was never taken.
        await Gate.WaitAsync(ct);
        // Running goes back to false on every path after this: Skipped when the lock is held
        // elsewhere, otherwise Record in the success branch or the catch.
        Status.Begin();
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // Stays null until the instance lock is held. ReleaseAsync then has nothing to dispose but
        // still releases Gate.
        IAsyncDisposable? only = null;
        try
        {
            only = await HoldAsync(scopes, log, ct);
            if (only == null) return 0;              // ina instancia prave prebuduje ucty
            var failed = new List<string>();
            // Each tenant gets its own scope and context, so entities tracked while building one
            // tenant never leak into the next. A failure is collected and the loop moves on.
            foreach (var tenant in DemoAccounts.Tenants)
            {
                try
                {
                    using var scope = scopes.CreateScope();
                    // The context is built by hand rather than resolved from the scope. The await
                    // using below is what disposes it.
                    var (db, seeder) = Open(scope);
                    await using var _ = db;

                    // IgnoreQueryFilters bypasses the model's global filters, so companies of any
                    // scope are seen. Soft-deleted ones are still excluded by the explicit
                    // DeletedAt check. An organization with only deleted companies counts as
                    // missing.
                    var missing = !await db.Organizations.AnyAsync(o => o.Id == tenant.OrganizationId, ct)
                        || !await db.Companies.IgnoreQueryFilters()
                            .AnyAsync(c => c.OrganizationId == tenant.OrganizationId && c.DeletedAt == null, ct);

                    // A company committed before its data survives a killed build and then holds
                    // no seeded rows. Treat such a half-built account as missing and rebuild it.
                    var incomplete = !missing && await IncompleteAsync(db, tenant, ct);
                    if (incomplete) log.LogWarning(
                        "Demo account {Slug}: company data are incomplete – rebuilding", tenant.Slug);

                    // The same flag becomes BuildAsync's wipe argument. For an account that is
                    // present and complete, BuildAsync only refreshes the organization and admin
                    // user.
                    if (missing || incomplete) created++;
                    await BuildAsync(db, seeder, tenant, missing || incomplete, log, ct);
                }
                catch (Exception ex) when (!ct.IsCancellationRequested)
                {
                    Fail(failed, tenant, ex, "ensure", log);
                }
            }
            // Runs only after every tenant has been tried, so one broken tenant does not block the
            // rest. The thrown exception is recorded by the outer catch.
            ThrowIfFailed(failed);
            Status.Record("ensure", watch.ElapsedMilliseconds, null);
        }
        catch (Exception ex)
        {
            Status.Record("ensure", watch.ElapsedMilliseconds, ex.Message);
            throw;
        }
        finally
        {
            await ReleaseAsync(only);
        }
        return created;
    }

    /// <summary>
    /// Claims exclusive right to the demo accounts for the current instance, or null when
    /// another instance already holds them.
    /// </summary>
    private static async Task<IAsyncDisposable?> HoldAsync(IServiceScopeFactory scopes, ILogger log,
        CancellationToken ct)
    {
        // A non-null result is the held lock. Disposing it in ReleaseAsync gives the lock up.
        var hold = await InstanceLock.TryAcquireAsync(scopes, InstanceLock.DemoAccounts, ct);
        if (hold != null) return hold;

        // Record is never reached on this path, so Running is cleared here. The Last fields keep
        // the previous run's values.
        Status.Skipped();
        log.LogInformation("Demo accounts: another instance is building or resetting them right now – this run is skipped");
        return null;
    }

    private static async Task ReleaseAsync(IAsyncDisposable? only)
    {
        try
        {
            // The nested finally releases Gate even if disposing the instance lock throws, so a
            // failed unlock cannot block later runs in this process.
            if (only != null) await only.DisposeAsync();
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>Vymaze demo data a ukazkove firmy prebuduje od nuly.</summary>
    public static async Task ResetAsync(IServiceScopeFactory scopes, ILogger log, CancellationToken ct = default)
    {
        await Gate.WaitAsync(ct);
        Status.Begin();
        var watch = System.Diagnostics.Stopwatch.StartNew();
        IAsyncDisposable? only = null;
        try
        {
            only = await HoldAsync(scopes, log, ct);
            if (only == null) return;                // ina instancia prave prebuduje ucty
            var failed = new List<string>();
            // Unlike EnsureAsync, every tenant is wiped and rebuilt, whatever state it is in.
            foreach (var tenant in DemoAccounts.Tenants)
            {
                try
                {
                    using var scope = scopes.CreateScope();
                    var (db, seeder) = Open(scope);
                    await using var _ = db;

                    await BuildAsync(db, seeder, tenant, wipe: true, log, ct);
                }
                catch (Exception ex) when (!ct.IsCancellationRequested)
                {
                    Fail(failed, tenant, ex, "reset", log);
                }
            }
            ThrowIfFailed(failed);
            Status.Record("reset", watch.ElapsedMilliseconds, null);
        }
        catch (Exception ex)
        {
            Status.Record("reset", watch.ElapsedMilliseconds, ex.Message);
            throw;
        }
        finally
        {
            await ReleaseAsync(only);
        }
    }

    /// <summary>
    /// Records the tenant's slug for the summary exception and logs the full exception with the
    /// operation name.
    /// </summary>
    private static void Fail(List<string> failed, DemoTenant tenant, Exception ex, string what,
        ILogger log)
    {
        failed.Add(tenant.Slug);
        log.LogError(ex, "Demo account {Slug}: {What} failed", tenant.Slug, what);
    }

    private static void ThrowIfFailed(List<string> failed)
    {
        // For example, two failures out of five tenants give "2 of 5 demo accounts failed: a, b
        // (see the log)".
        if (failed.Count > 0)
            throw new InvalidOperationException(
                $"{failed.Count} of {DemoAccounts.Tenants.Count} demo accounts failed: " +
                $"{string.Join(", ", failed)} (see the log)");
    }

    /// <summary>
    /// True when fewer companies hold seeded data than the account defines. Checked per company, not once
    /// for the whole tenant, because a build killed midway leaves some companies complete and others empty.
    /// </summary>
    private static async Task<bool> IncompleteAsync(AppDbContext db, DemoTenant tenant,
        CancellationToken ct)
    {
        // First check: every defined company id must exist, with 3 defined and 2 found returning
        // true. Second check: every existing company must have at least one NumberSeries row. With
        // 3 companies and series for only 2, the distinct count is 2, which is less than 3, so the
        // account is incomplete.
        var defined = tenant.Companies.Select(c => c.Id).ToList();
        var existing = await db.Companies.IgnoreQueryFilters()
            .Where(c => defined.Contains(c.Id))
            .Select(c => c.Id)
            .ToListAsync(ct);
        if (existing.Count < defined.Count) return true;

        var withData = await db.NumberSeries.IgnoreQueryFilters()
            .Where(s => existing.Contains(s.CompanyId))
            .Select(s => s.CompanyId)
            .Distinct()
            .CountAsync(ct);
        return withData < existing.Count;
    }

    private static (AppDbContext Db, DemoRealisticSeeder Seeder) Open(IServiceScope scope)
    {
        // One company scope object is shared by the context, the document service and the seeder,
        // so all three work against the same scope instance.
        var companyScope = new DemoCompanyScope();
        var db = new AppDbContext(
            scope.ServiceProvider.GetRequiredService<Microsoft.EntityFrameworkCore.DbContextOptions<AppDbContext>>(),
            companyScope, null, null);
        var seeder = new DemoRealisticSeeder(db, new Briremex.Api.Features.Documents.DocumentService(db, companyScope), companyScope);
        return (db, seeder);
    }

    /// <summary>
    /// Upserts the organization and admin user and saves them. Without wipe it stops there. With
    /// wipe it deletes all of the organization's companies and recreates each defined company with
    /// its defaults and seeded data. Callers pass a context they own and dispose.
    /// </summary>
    public static async Task BuildAsync(AppDbContext db, DemoRealisticSeeder seeder, DemoTenant tenant, bool wipe, ILogger log, CancellationToken ct)
    {
        var now = DateTime.UtcNow;

        // Organizacia (bez tenant filtra - je to tenant samotny).
        var org = await db.Organizations.FindAsync([tenant.OrganizationId], ct);
        if (org == null)
        {
            org = new Domain.Organization { Id = tenant.OrganizationId, CreatedAt = now };
            db.Organizations.Add(org);
        }
        // The name is overwritten on every run, so the organization always carries the tenant's
        // current name.
        org.Name = tenant.OrganizationName;

        // Admin uzivatel. E-mail existujuceho uzivatela nemenime - je to jeho login.
        var user = await db.Users.FindAsync([tenant.UserId], ct);
        if (user == null)
        {
            // This return comes before any SaveChangesAsync, so an organization added or renamed
            // above stays unsaved in this context.
            if (await db.Users.AnyAsync(u => u.Email == tenant.Email, ct))
            {
                log.LogError("Demo account {Slug}: e-mail {Email} belongs to another user – tenant skipped",
                    tenant.Slug, tenant.Email);
                return;
            }
            user = new Domain.User { Id = tenant.UserId, Email = tenant.Email, CreatedAt = now };
            db.Users.Add(user);
        }
        // These fields are rewritten on every run, so the demo user always ends up active,
        // ungrouped and in the tenant's organization with the demo role.
        user.Name = tenant.UserName;
        user.Role = DemoAccounts.Role;
        user.OrganizationId = org.Id;
        user.GroupId = null;
        user.DeactivatedAt = null;
        // An existing confirmation time is kept; only a never-confirmed user gets the current
        // time.
        var confirmed = user.EmailConfirmedAt ?? now;
        user.EmailConfirmedAt = confirmed;
        // The hash is rewritten only when it is empty, flagged for rehash, or no longer matches
        // the tenant password. Otherwise repeated runs would store a new hash every time.
        if (user.PasswordHash.Length == 0
            || PasswordHasher.NeedsRehash(user.PasswordHash)
            || !PasswordHasher.Verify(tenant.Password, user.PasswordHash))
            user.PasswordHash = PasswordHasher.Hash(tenant.Password);
        // Only a full rebuild writes a new security stamp; ensure runs on complete accounts leave
        // it as it is.
        if (wipe) user.SecurityStamp = Guid.NewGuid().ToString("N");

        // Organization and admin user are saved before any company that references them.
        await db.SaveChangesAsync(ct);

        if (!wipe) return;

        // Rebuild od nuly: stare firmy tenanta aj s ich datami zmazeme.
        var oldIds = await db.Companies.IgnoreQueryFilters()
            .Where(c => c.OrganizationId == org.Id)
            .Select(c => c.Id)
            .ToListAsync(ct);
        // The bulk deletes below bypass the change tracker. Clearing it stops already tracked
        // entities from disagreeing with the rows that are removed.
        db.ChangeTracker.Clear();

        // Vlastna transakcia len ak ziadna este nebezi; dispose bez commitu = rollback.
        await using (var tx = db.Database.CurrentTransaction == null ? await db.Database.BeginTransactionAsync(ct) : null)
        {
            foreach (var oldId in oldIds)
            {
                // The company's data are removed first and the company row last. Neither call
                // receives the cancellation token.
                await CompanyData.DeleteAllAsync(db, oldId);
                await db.Companies.IgnoreQueryFilters().Where(c => c.Id == oldId).ExecuteDeleteAsync(ct);
            }
            if (tx != null) await tx.CommitAsync(ct);
        }

        // Each rebuilt company gets one fiscal year covering the current calendar year, from
        // January 1 to December 31 of that year.
        var year = DateTime.Today.Year;
        foreach (var def in tenant.Companies)
        {
            // Ids come from the tenant definition, so a rebuilt company keeps the same id as
            // before the wipe.
            var co = new Domain.Company
            {
                Id = def.Id,
                OrganizationId = org.Id,
                Name = def.Name,
                Ico = def.Ico,
                Dic = def.Dic,
                IcDph = def.IcDph,
                Street = def.Street,
                City = def.City,
                Zip = def.Zip,
                Country = "SK",
                Iban = def.Iban,
                IsVatPayer = def.IsVatPayer,
                VatPeriod = def.VatPeriod,
                AccountingSystem = def.AccountingSystem,
                PayrollEnabled = def.PayrollEnabled,
                LegalForm = def.LegalForm,
                AccountingUnitType = def.UnitType,
                SkNace = def.SkNace,
                Email = tenant.Email,
                IsDemo = false,
            };
            co.FiscalYears.Add(new Domain.FiscalYear
            {
                Year = year,
                From = new DateOnly(year, 1, 1),
                To = new DateOnly(year, 12, 31),
            });
            db.Companies.Add(co);
            // Each company is saved and seeded on its own rather than in one transaction. A build
            // killed midway leaves earlier companies complete and later ones missing or empty,
            // which IncompleteAsync detects on the next ensure.
            await db.SaveChangesAsync(ct);

            await Seed.SeedCompanyDefaultsAsync(db, co.Id, year);
            // The company is written; the seeder starts from an empty change tracker.
            db.ChangeTracker.Clear();

            var watch = System.Diagnostics.Stopwatch.StartNew();
            await seeder.SeedAsync(def, year, log);
            // Clearing again means the next company in the loop also starts from an empty change
            // tracker.
            db.ChangeTracker.Clear();
            log.LogInformation("Demo company {Key} seeded in {Ms} ms", def.Key, watch.ElapsedMilliseconds);
        }

        log.LogInformation("Demo account {Slug} rebuilt: {Count} companies", tenant.Slug, tenant.Companies.Count);
    }
}

/// <summary>
/// Stav udrzbovych uloh demo uctov: beziaca uloha, posledne dokoncenie
/// a cas dalsieho spustenia.
/// </summary>
public sealed class DemoAccountsStatus
{
    /// <summary>
    /// Begin sets this; Skipped and Record clear it.
    /// </summary>
    public bool Running { get; private set; }
    public DateTime? LastRunAt { get; private set; }
    public string? LastKind { get; private set; }
    /// <summary>
    /// Null until the first Record call; afterwards true exactly when that run finished without an
    /// error message.
    /// </summary>
    public bool? LastOk { get; private set; }
    public string? LastError { get; private set; }
    public long LastDurationMs { get; private set; }
    /// <summary>
    /// The only property with a public setter; the reset service writes it before each wait.
    /// </summary>
    public DateTime? NextRunAt { get; set; }

    public void Begin() => Running = true;

    /// <summary>
    /// Leaves every Last field unchanged, so a skipped run does not overwrite the previous result.
    /// </summary>
    public void Skipped() => Running = false;

    public void Record(string kind, long durationMs, string? error)
    {
        Running = false;
        LastRunAt = DateTime.UtcNow;
        LastKind = kind;
        // For example, Record("reset", 1200, null) stores LastOk true and LastError null.
        LastOk = error == null;
        LastError = error;
        LastDurationMs = durationMs;
    }
}

/// <summary>
/// Server-side cyklus udrzby demo uctov. Po starte dobuduje chybajuce ucty
/// a potom ich kazdy den v nastavenom case a casovom pasme vymaze a prebuduje.
/// </summary>
public class DemoAccountsResetService : BackgroundService
{
    private readonly IServiceScopeFactory _scopes;
    private readonly DemoAccountsOptions _options;
    private readonly ILogger<DemoAccountsResetService> _log;

    public DemoAccountsResetService(IServiceScopeFactory scopes, DemoAccountsOptions options,
        ILogger<DemoAccountsResetService> log)
    {
        _scopes = scopes;
        _options = options;
        _log = log;
    }

    /// <summary>
    /// Sequence: wait 20 seconds, run ensure once, then loop forever computing the wait to the next
    /// daily reset and running reset.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        // Kratky odklad po starte aplikacie.
        try { await Task.Delay(TimeSpan.FromSeconds(20), ct); }
        catch (OperationCanceledException) { return; }

        // RunAsync swallows failures, so a failed ensure still lets the daily reset loop start.
        await RunAsync(() => DemoAccountsSeeder.EnsureAsync(_scopes, _log, ct), "ensure", ct);

        while (!ct.IsCancellationRequested)
        {
            // The wait is recomputed from the current time on every pass, so a long reset does not
            // push later resets off schedule.
            var wait = DemoAccounts.UntilNextReset(DateTimeOffset.UtcNow, _options);
            DemoAccountsSeeder.Status.NextRunAt = DateTime.UtcNow.Add(wait);
            _log.LogInformation("Demo accounts: next reset in {Wait} (daily at {At} {Zone})",
                wait, _options.ResetAt, _options.TimeZone);

            // Cancellation during the wait ends the loop instead of running one more reset.
            try { await Task.Delay(wait, ct); }
            catch (OperationCanceledException) { break; }

            await RunAsync(() => DemoAccountsSeeder.ResetAsync(_scopes, _log, ct), "reset", ct);
        }
    }

    /// <summary>
    /// An OperationCanceledException is ignored only when this service's token is cancelled. Any
    /// other exception, including a cancellation from another source, is logged and not rethrown,
    /// so the loop keeps running.
    /// </summary>
    private async Task RunAsync(Func<Task> action, string what, CancellationToken ct)
    {
        try
        {
            await action();
            _log.LogInformation("Demo accounts: {What} done", what);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { }
        catch (Exception ex)
        {
            _log.LogError(ex, "Demo accounts: {What} failed", what);
        }
    }
}
