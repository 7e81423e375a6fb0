using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Bank;

/// <summary>
/// Imports the ECB reference exchange rates for all companies once a day, at a configured local time.
/// </summary>
public sealed class EcbRateJob(
    IServiceProvider sp,
    IConfiguration cfg,
    IHttpClientFactory http,
    ILogger<EcbRateJob> log) : BackgroundService
{
    public const string DefaultTime = "16:30";

    /// <summary>
    /// The status is always replaced as a whole record via `with`. Together with volatile, a reader
    /// never sees a half-updated status.
    /// </summary>
    private static volatile EcbJobStatus _status = new(
        Enabled: false, DailyAt: DefaultTime, NextRunAt: null, LastRunAt: null);

    /// <summary>Posledný stav plánovača.</summary>
    public static EcbJobStatus Status => _status;

    /// <inheritdoc />
    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        // Master switch off: say so once and stay idle.
        var enabled = cfg.GetValue<bool?>("ExchangeRates:AutoDaily") == true;
        // A missing or malformed DailyAt falls back to 16:30 instead of failing.
        var at = ParseTime(cfg["ExchangeRates:DailyAt"]);
        _status = new EcbJobStatus(enabled, at.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture),
            null, null);

        if (!enabled)
        {
            log.LogInformation("ECB daily exchange rates are off (ExchangeRates:AutoDaily = false)");
            // Returning ends the background loop. RunOnceAsync is public and can still be called
            // directly.
            return;
        }

        var zone = Zone();
        while (!ct.IsCancellationRequested)
        {
            // The next run is recomputed from the current time on every pass, so a slow import
            // does not shift later runs.
            var next = NextRun(DateTimeOffset.UtcNow, at, zone);
            _status = _status with { NextRunAt = next };
            try
            {
                await Task.Delay(next - DateTimeOffset.UtcNow, ct);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            await RunOnceAsync(ct);
        }
    }

    public static TimeZoneInfo Zone()
    {
        // This uses the IANA zone id. On a host without that id, the server's local zone is used
        // instead.
        try { return TimeZoneInfo.FindSystemTimeZoneById("Europe/Bratislava"); }
        catch (TimeZoneNotFoundException) { return TimeZoneInfo.Local; }
        catch (InvalidTimeZoneException) { return TimeZoneInfo.Local; }
    }

    /// <summary>
    /// The next time the job should fire: today at <paramref name="at"/> in the given zone, or – if it has
    /// already passed – the next (zone-adjusted) day, so the DST transition days don't shift the hour.
    /// </summary>
    public static DateTimeOffset NextRun(DateTimeOffset now, TimeOnly at, TimeZoneInfo zone)
    {
        var local = TimeZoneInfo.ConvertTime(now, zone);
        // Unspecified kind makes GetUtcOffset treat `day` as wall-clock time in `zone`. For
        // example, 16:30 in summer becomes 14:30 UTC.
        var day = new DateTime(local.Year, local.Month, local.Day, at.Hour, at.Minute, 0, DateTimeKind.Unspecified);
        // Today's time may already have passed, for example at 17:00 with `at` = 16:30. In that
        // case tomorrow's time is tried, and the third pass is a safeguard.
        for (var i = 0; i < 3; i++)
        {
            var offset = zone.GetUtcOffset(day);
            var candidate = new DateTimeOffset(day, offset);
            if (candidate > now) return candidate;
            day = day.AddDays(1); // a DST day is 23 or 25 hours long – the wall clock still says `at`
        }
        return new DateTimeOffset(day, zone.GetUtcOffset(day));
    }

    /// <summary>A bad value falls back to the default – the job must not die on a typo in config.</summary>
    public static TimeOnly ParseTime(string? s) =>
        TimeOnly.TryParseExact(s?.Trim(), "H:mm", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var t)
            ? t
            : TimeOnly.ParseExact(DefaultTime, "H:mm", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>Runs the import now for all companies.</summary>
    public async Task<EcbJobStatus> RunOnceAsync(CancellationToken ct)
    {
        try
        {
            // Download and parse happen before the lock is taken, so a network or parse error
            // never holds the lock and ends up in LastError.
            var (date, rates) = ExchangeRateEndpoints.ParseEcb(await ExchangeRateEndpoints.DownloadEcbAsync(http, ct,
                ExchangeRateEndpoints.DailyUrl(cfg)));

            await using var mine = await InstanceLock.TryAcquireAsync(sp.GetRequiredService<IServiceScopeFactory>(),
                job: InstanceLock.EcbRates, ct: ct);
            // A skipped run returns the status unchanged, so LastRunAt still refers to the last
            // run this instance performed.
            if (mine is null)
            {
                log.LogInformation("ECB rates: another instance is importing them right now – this run is skipped");
                return _status;
            }

            using var scope = sp.CreateScope();
            var options = scope.ServiceProvider.GetRequiredService<DbContextOptions<AppDbContext>>();
            AppDbContext Open(Guid? id) => new(options, new JobCompanyScope(id));

            var (companies, created, updated) = await ImportAllAsync(Open, date, rates, ct);

            _status = _status with
            {
                LastRunAt = DateTimeOffset.UtcNow,
                LastRateDate = date,
                LastCompanies = companies,
                LastCreated = created,
                LastUpdated = updated,
                LastError = null,
            };
            log.LogInformation(
                "ECB rates of {Date} imported for {Companies} companies ({Created} new, {Updated} updated)",
                date, companies, created, updated);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Only the host's cancellation is rethrown. Other cancellations, such as an HTTP
            // timeout, are recorded as LastError.
            throw; // application shutdown – don't pollute the diagnostic status
        }
        catch (Exception ex)
        {
            _status = _status with
            {
                LastRunAt = DateTimeOffset.UtcNow,
                LastError = ex is ApiException api ? api.Detail ?? api.Title : ex.Message,
            };
            log.LogError(ex, "ECB daily exchange rates failed");
        }
        return _status;
    }

    /// <summary>
    /// Imports one rate set into every company – a separate context and a single commit per company.
    /// </summary>
    public static async Task<(int Companies, int Created, int Updated)> ImportAllAsync(
        Func<Guid?, AppDbContext> open, DateOnly date, IReadOnlyDictionary<string, decimal> rates,
        CancellationToken ct = default)
    {
        // an own context for each company
        List<Guid> ids;
        // The company list uses the unscoped context (null id). The order by name makes the import
        // order repeatable.
        await using (var all = open(null))
            ids = await all.Companies.OrderBy(c => c.Name).Select(c => c.Id).ToListAsync(ct);

        var created = 0;
        var updated = 0;
        foreach (var id in ids)
        {
            await using var db = open(id);
            db.AuditSkipAdded = true;

            foreach (var (code, rate) in rates)
            {
                var (row, isNew) = await ExchangeRateEndpoints.UpsertAsync(db, id, date, code, rate, "ECB");
                // A row counts as updated only if the upsert left it Modified. An unchanged rate
                // is not counted.
                if (isNew) created++;
                else if (db.Entry(row).State == EntityState.Modified) updated++;
            }
            // Each company is committed separately. If a later company fails, the earlier ones
            // stay imported and the exception reaches RunOnceAsync.
            await db.SaveChangesAsync(ct);
        }
        return (ids.Count, created, updated);
    }

    /// <summary>Daily sync is a system action, so the company has to come from a job, not the request.</summary>
    private sealed class JobCompanyScope(Guid? id) : ICompanyContext
    {
        public const string Author = "systém (kurzy ECB)";
        /// <summary>
        /// Without a scope this is Guid.Empty, while RequireCompany throws.
        /// </summary>
        public Guid CompanyId => id ?? Guid.Empty;
        public Guid RequireCompany() =>
            id ?? throw new InvalidOperationException("The ECB job has no company scope here.");
        public string UserEmail => Author;
    }
}
