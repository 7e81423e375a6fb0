/*
 * Periodically checks that the backup store holds a fresh dump and records the result in
 * BackupState. ExecuteAsync first handles the disabled and unconfigured cases by writing a final
 * status and stopping. Otherwise it marks the status unknown, waits the initial delay and then
 * calls CheckOnceAsync once per interval until cancellation. Each pass lists keys under Prefix,
 * passes them and any listing error to BackupStatus.Evaluate, and merges the result into the state
 * while keeping the run fields.
 */
namespace Briremex.Api.Features.Ops;

/// <summary>Opätovné overovanie zálohy v pozadí (~hodinové):
/// naposledy zistený dump musí byť čerstvý podľa <see cref="BackupOptions.CheckOptions"/>.</summary>
public sealed class BackupCheckJob(
    BackupOptions options,
    IBackupStore store,
    BackupState state,
    TimeProvider clock,
    ILogger<BackupCheckJob> log) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        // When backups are disabled, the service ends with a Disabled status and never lists the
        // store.
        if (!options.Enabled)
        {
            state.Set(new BackupStatusInfo(BackupHealth.Disabled, null, null, "Backup:Enabled = false",
                null, null, null, null));
            return;
        }

        if (!options.HasStore)
        {
            state.Set(new BackupStatusInfo(BackupHealth.Error, null, clock.GetUtcNow(),
                "Backup:Spaces:{Endpoint,Bucket,Key,Secret} incomplete",
                null, null, null, null));
            log.LogError("Backup is enabled but Backup:Spaces (Endpoint, Bucket, Key, Secret) is incomplete – backups cannot be checked");
            return;
        }

        // NextRunAt is kept from the existing state because BackupScheduleJob also writes it
        // through Update.
        state.Update(s => new BackupStatusInfo(BackupHealth.Unknown, null, null, "not checked yet",
            null, null, null, s.NextRunAt));
        // The interval has a floor of 0.25 h, so an IntervalHours of 0 or below still checks every
        // 15 minutes instead of looping without a pause.
        var interval = TimeSpan.FromHours(Math.Max(0.25, options.Check.IntervalHours));
        // A negative InitialDelaySeconds is clamped to 0, and cancellation during the wait ends
        // the service quietly.
        try { await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, options.Check.InitialDelaySeconds)), ct); }
        catch (OperationCanceledException) { return; }
        while (!ct.IsCancellationRequested)
        {
            await CheckOnceAsync(ct);
            try { await Task.Delay(interval, ct); }
            catch (OperationCanceledException) { break; }
        }
    }

    /// <summary>Jeden prechod; vráti nový stav (a zaznamená ho do <see cref="BackupState"/>).</summary>
    public async Task<BackupStatusInfo> CheckOnceAsync(CancellationToken ct)
    {
        string? fetchError = null;
        IReadOnlyList<StoredObject> objects = [];
        // Only cancellation of ct propagates. Any other failure, including an
        // OperationCanceledException from elsewhere, becomes fetchError and is evaluated with an
        // empty list.
        try { objects = await store.ListAsync(options.Prefix, ct); }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception e) { fetchError = e.Message; }

        var now = clock.GetUtcNow();
        var evaluated = BackupStatus.Evaluate(true, objects.Select(o => o.Key), now,
            TimeSpan.FromHours(options.Check.MaxAgeHours), fetchError);

        // údaje o behoch úlohy (LastRun*, NextRunAt) ostanú – listing ich nezisťuje
        state.Update(s => evaluated with
        {
            LastRunAt = s.LastRunAt, LastRunKey = s.LastRunKey, LastRunError = s.LastRunError, NextRunAt = s.NextRunAt,
        });

        // The merged state is read back instead of evaluated, so the log and the return value
        // include the preserved run fields.
        var current = state.Current;
        if (current.IsAlarming)
            log.LogError("Backup check: {Status} – {Message} (latest {Latest})", current.Health, current.Message, current.Latest);
        else
            log.LogInformation("Backup check: {Status}, latest {Latest} ({Age} h old)",
                current.Health, current.Latest, current.AgeHours(now));
        return current;
    }
}
