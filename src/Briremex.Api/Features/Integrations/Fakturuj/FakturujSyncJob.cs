using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;

namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>
/// Synchronizácia všetkých firiem napojených na fakturuj.si na pozadí: nočný úplný beh o
/// <see cref="FakturujOptions.DailyAt"/> a priebežný beh každých <see cref="FakturujOptions.SyncEveryMinutes"/> minút.
/// Stav posledného nočného behu ukazuje /superadmin/jobs a health.
/// </summary>
public sealed class FakturujSyncJob(
    IServiceScopeFactory scopes,
    FakturujOptions options,
    ILogger<FakturujSyncJob> log) : BackgroundService
{
    public const string DailyTrigger = "daily";
    public const string AutoTrigger = "auto";

    /// <summary>Výsledok nočného behu: počet napojení, behy s chybou synchronizácie a behy, ktoré spadli.</summary>
    public sealed record DailyResult(int Companies, int WithErrors, int Crashed, DateTime FinishedAt);

    private static volatile DailyResult? _lastDaily;
    private static DateTime? _nextDailyRunAt;

    /// <summary>Posledný dokončený nočný beh (od štartu procesu).</summary>
    public static DailyResult? LastDaily => _lastDaily;

    /// <summary>Najbližší nočný beh (UTC), kým úloha beží.</summary>
    public static DateTime? NextDailyRunAt => _nextDailyRunAt;

    /// <summary>Čas nočného behu; null = nočný beh vypnutý (prázdne alebo neplatné <c>Fakturuj:DailyAt</c>).</summary>
    public static TimeOnly? DailyTime(FakturujOptions o) =>
        TimeOnly.TryParseExact(o.DailyAt?.Trim(), "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
            ? t
            : null;

    private TimeZoneInfo Zone()
    {
        try { return TimeZoneInfo.FindSystemTimeZoneById(options.TimeZone); }
        catch (TimeZoneNotFoundException) { return Bank.EcbRateJob.Zone(); }
        catch (InvalidTimeZoneException) { return Bank.EcbRateJob.Zone(); }
    }

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        var daily = DailyTime(options);
        var every = options.SyncEveryMinutes > 0 ? TimeSpan.FromMinutes(options.SyncEveryMinutes) : (TimeSpan?)null;
        if (daily is null && every is null)
        {
            log.LogInformation("fakturuj.si background sync is off (Fakturuj:DailyAt and Fakturuj:SyncEveryMinutes)");
            return;
        }
        var zone = Zone();
        var nextAuto = every is { } e ? DateTimeOffset.UtcNow + e : (DateTimeOffset?)null;
        while (!ct.IsCancellationRequested)
        {
            var nextDaily = daily is { } at ? Bank.EcbRateJob.NextRun(DateTimeOffset.UtcNow, at, zone) : (DateTimeOffset?)null;
            _nextDailyRunAt = nextDaily?.UtcDateTime;
            var isDaily = nextDaily is not null && (nextAuto is null || nextDaily <= nextAuto);
            var due = isDaily ? nextDaily!.Value : nextAuto!.Value;
            try
            {
                var wait = due - DateTimeOffset.UtcNow;
                if (wait > TimeSpan.Zero) await Task.Delay(wait, ct);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            try
            {
                if (isDaily) _lastDaily = await RunAllAsync(DailyTrigger, ct);
                else await RunAllAsync(AutoTrigger, ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                log.LogError(ex, "fakturuj.si background sync ({Trigger}) failed", isDaily ? DailyTrigger : AutoTrigger);
                if (isDaily) _lastDaily = new DailyResult(0, 0, 1, DateTime.UtcNow);
            }
            if (!isDaily && every is { } step) nextAuto = DateTimeOffset.UtcNow + step;
        }
        _nextDailyRunAt = null;
    }

    /// <summary>Jeden beh pre všetky napojené firmy; chyba jednej firmy ostatné nezastaví.</summary>
    private async Task<DailyResult> RunAllAsync(string trigger, CancellationToken ct)
    {
        List<Guid> companies;
        using (var scope = scopes.CreateScope())
        {
            var dbOptions = scope.ServiceProvider.GetRequiredService<DbContextOptions<AppDbContext>>();
            await using var db = new AppDbContext(dbOptions, new SyncCompanyScope(Guid.Empty));
            companies = await db.IntegrationConnections.AsNoTracking().IgnoreQueryFilters()
                .Where(c => c.Provider == FakturujSyncService.Provider)
                .Select(c => c.CompanyId).Distinct().ToListAsync(ct);
        }

        int withErrors = 0, crashed = 0;
        foreach (var companyId in companies)
        {
            ct.ThrowIfCancellationRequested();
            if (FakturujSyncRunner.IsRunning(companyId)) continue;
            try
            {
                var run = await FakturujSyncRunner.RunAsync(scopes, companyId, trigger, log, ct);
                if (run is { Ok: false }) withErrors++;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                throw;
            }
            catch (Exception ex)
            {
                crashed++;
                log.LogError(ex, "fakturuj.si sync ({Trigger}) of company {Company} crashed", trigger, companyId);
            }
        }
        log.LogInformation("fakturuj.si sync ({Trigger}): {Companies} connections, {WithErrors} with errors, {Crashed} crashed",
            trigger, companies.Count, withErrors, crashed);
        return new DailyResult(companies.Count, withErrors, crashed, DateTime.UtcNow);
    }
}
