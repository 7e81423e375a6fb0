namespace Briremex.Api.Features.Ops;

/// <summary>Stav zálohy, ako ho vidí kontrola zdravia.</summary>
public enum BackupHealth { Unknown, Disabled, Missing, Ok, Stale, Empty, Error }

/// <summary>Posledne zistený stav zálohy a behov zálohovacej úlohy.</summary>
public sealed record BackupStatusInfo(
    BackupHealth Health,
    DateTimeOffset? Latest,
    DateTimeOffset? CheckedAt,
    string? Message = null,
    DateTimeOffset? LastRunAt = null,
    string? LastRunKey = null,
    string? LastRunError = null,
    DateTimeOffset? NextRunAt = null)
{
    /// <summary>Zapnutá záloha, ktorá chýba, je stará alebo sa nedá overiť.</summary>
    public bool IsAlarming => Health is BackupHealth.Stale or BackupHealth.Empty or BackupHealth.Error;

    /// <summary>
    /// Rounded to one decimal: 90 minutes gives 1.5.
    /// </summary>
    public double? AgeHours(DateTimeOffset now) => Latest is { } l ? Math.Round((now - l).TotalHours, 1) : null;
}

/// <summary>Zdieľaný stav zálohy (kontrola, plán, beh) pre /api/health.</summary>
public sealed class BackupState
{
    private readonly object _gate = new();
    private BackupStatusInfo _current = new(BackupHealth.Unknown, null, null, "not checked yet");

    /// <summary>
    /// Records are immutable, so a returned snapshot stays consistent after the lock is released.
    /// </summary>
    public BackupStatusInfo Current { get { lock (_gate) return _current; } }

    public void Set(BackupStatusInfo info) { lock (_gate) _current = info; }

    /// <summary>
    /// The change runs under the lock, so concurrent updates of different fields do not overwrite
    /// each other.
    /// </summary>
    public void Update(Func<BackupStatusInfo, BackupStatusInfo> change) { lock (_gate) _current = change(_current); }
}
