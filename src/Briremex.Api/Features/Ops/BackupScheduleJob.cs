/*
 * Runs in-process daily backups at a configured local time, but only when both Backup:Enabled and
 * Backup:Schedule:Enabled are set. Each loop asks EcbRateJob.NextRun for the next instant in the
 * configured zone and publishes it as NextRunAt in BackupState. It then sleeps until that instant
 * and calls BackupRunner.RunAsync. Cancellation during the sleep ends the loop.
 */
using System.Globalization;
using Briremex.Api.Features.Bank;

namespace Briremex.Api.Features.Ops;

/// <summary>Denné zálohovanie v pozadí v nastavenom čase cez <see cref="BackupRunner"/>.</summary>
public sealed class BackupScheduleJob(
    BackupOptions options,
    BackupRunner runner,
    BackupState state,
    ILogger<BackupScheduleJob> log) : BackgroundService
{
    /// <summary>Predvolený denný čas zálohovania.</summary>
    public const string DefaultTime = "02:30";

    /// <summary>Čas "čč:mm"; nesprávny vstup → predvolený čas.</summary>
    public static TimeOnly ParseTime(string? s) =>
        TimeOnly.TryParseExact(s?.Trim(), "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t)
            ? t
            : TimeOnly.ParseExact(DefaultTime, "H:mm", CultureInfo.InvariantCulture);

    /// <summary>Časové pásmo podľa mena IANA (predvolene Europe/Bratislava); ak ho systém nepozná, platí UTC.</summary>
    public static TimeZoneInfo Zone(string? id)
    {
        // A blank id falls back to Europe/Bratislava, and an id the system cannot find or load
        // yields UTC instead of throwing.
        try { return TimeZoneInfo.FindSystemTimeZoneById(string.IsNullOrWhiteSpace(id) ? "Europe/Bratislava" : id.Trim()); }
        catch (TimeZoneNotFoundException) { return TimeZoneInfo.Utc; }
        catch (InvalidTimeZoneException) { return TimeZoneInfo.Utc; }
    }

    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        if (!options.Enabled || !options.Schedule.Enabled)
        {
            log.LogInformation("In-process backup schedule is off (Backup:Enabled = {Enabled}, Backup:Schedule:Enabled = {Schedule}); the App Platform job `backup` is expected to make the dumps",
                options.Enabled, options.Schedule.Enabled);
            return;
        }

        // An invalid DailyAt such as "25:00" or "2.30" becomes 02:30; the "H:mm" format accepts
        // both "2:30" and "02:30".
        var at = ParseTime(options.Schedule.DailyAt);
        var zone = Zone(options.Schedule.TimeZone);
        log.LogInformation("In-process backup schedule: daily at {At} {Zone}", at, zone.Id);
        while (!ct.IsCancellationRequested)
        {
            var now = DateTimeOffset.UtcNow;
            var next = EcbRateJob.NextRun(now, at, zone);
            // NextRunAt is set before waiting, so the status shows the upcoming run for the whole
            // sleep.
            state.Update(s => s with { NextRunAt = next });
            try { await Task.Delay(next - now, ct); }
            catch (OperationCanceledException) { break; }

            await runner.RunAsync(ct);
        }
    }
}
