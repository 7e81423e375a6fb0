/*
 * Serves the health check. It probes the database through DatabaseHealthProbe and compares the
 * X-Admin-Token header with the configured Admin:Token to decide whether the caller may see
 * details. Only such a caller gets the backup, monitoring, client and background-job state and the
 * app version in the HealthDto. The database result alone picks the status code, while the status
 * word also weighs backup and job alarms.
 */
using System.Security.Cryptography;
using System.Text;
using Briremex.Api.Data;
using Briremex.Api.Features.Demo;
using Briremex.Api.Features.Integrations.Fakturuj;
using Briremex.Api.Features.Ops;
using Briremex.Api.Infrastructure.Hosting;
using Briremex.Api.Infrastructure.Monitoring;

namespace Briremex.Api;

public partial class Program
{
    /// <summary>GET /api/health: 200 while the database answers, 503 when it does not. The backup, monitoring,
    /// client and job details are shown only to a caller that presents <c>Admin:Token</c> in <c>X-Admin-Token</c>.</summary>
    private static async Task<IResult> HealthAsync(HttpContext http, AppDbContext db, DatabaseHealthProbe probe,
        IConfiguration config, BackupOptions backup, BackupState backupState, SentryMonitoringOptions sentry,
        ClientOptions client, ShellReleaseManifest shell, DemoAccountsOptions demoAccounts, FakturujOptions fakturuj,
        TimeProvider clock, CancellationToken ct)
    {
        // The probe wraps CanConnectAsync, and its answer alone decides between 200 and 503 below.
        var up = await probe.IsUpAsync(c => db.Database.CanConnectAsync(c), ct);
        var now = clock.GetUtcNow();
        var token = config["Admin:Token"];
        var presented = http.Request.Headers["X-Admin-Token"].FirstOrDefault();
        // Details need both a non-empty configured token and a presented header. The UTF-8 bytes
        // are compared with FixedTimeEquals, which returns false when the lengths differ.
        var details = !string.IsNullOrEmpty(token) && presented is not null
            && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(presented), Encoding.UTF8.GetBytes(token));

        // Without details, backup and monitoring keep their Hidden values while client and jobs
        // stay null.
        BackupHealthDto? backupDto = BackupHealthDto.Hidden;
        MonitoringHealthDto? monitoring = MonitoringHealthDto.Hidden;
        ClientHealthDto? clientDto = null;
        JobsHealthDto? jobs = null;
        var alarming = false;
        if (details)
        {
            var b = backupState.Current;
            // With backups turned off the health reads "disabled" whatever the state holds.
            // Otherwise it is the lower-cased enum name, and Message falls back to the last run
            // error.
            backupDto = new BackupHealthDto(backup.Enabled ? b.Health.ToString().ToLowerInvariant() : "disabled",
                b.Latest, b.AgeHours(now), b.CheckedAt, b.LastRunAt, b.NextRunAt, b.Message ?? b.LastRunError);
            monitoring = new MonitoringHealthDto(sentry.IsEnabled ? "sentry" : "off");
            clientDto = new ClientHealthDto(client.MinShellVersion ?? "", await shell.LatestShellVersionAsync(ct) ?? "",
                client.Downloads.BaseUrl ?? "", config.GetValue<bool>("Replica:WriteEnabled"));
            jobs = JobsHealth.From(demoAccounts, DemoAccountsSeeder.Status, fakturuj, FakturujSyncJob.LastDaily, FakturujSyncJob.NextDailyRunAt);
            // Backup alarms count only when backups are enabled. Either alarm turns the status
            // into degraded.
            alarming = (backup.Enabled && b.IsAlarming) || JobsHealth.IsAlarming(jobs);
        }

        // A down database gives "unhealthy" even when an alarm is set. Otherwise an alarm gives
        // "degraded", else "ok".
        var dto = new HealthDto(!up ? "unhealthy" : alarming ? "degraded" : "ok", now.UtcDateTime,
            details ? AppVersion.Value : null, up ? "up" : "down", backupDto, monitoring, clientDto, jobs);
        return Results.Json(dto, statusCode: up ? StatusCodes.Status200OK : StatusCodes.Status503ServiceUnavailable);
    }
}
