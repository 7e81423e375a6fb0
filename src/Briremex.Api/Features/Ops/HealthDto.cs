namespace Briremex.Api.Features.Ops;

/// <summary>Veřejná kontrola zdraví. Odhalovací pole jen při <c>Admin:Token</c>.</summary>
public sealed record HealthDto(
    string Status,
    DateTime Time,
    string? Version,
    string? Database,
    BackupHealthDto? Backup,
    MonitoringHealthDto? Monitoring,
    ClientHealthDto? Client,
    JobsHealthDto? Jobs = null);

/// <summary>Stav pozadí prací pro health.</summary>
public sealed record JobsHealthDto(JobHealthDto DemoReset, JobHealthDto FakturujDaily);

/// <summary>Detail zálohy pro kontrolu zdraví.</summary>
public sealed record BackupHealthDto(
    string Status,
    DateTimeOffset? Latest,
    double? AgeHours,
    DateTimeOffset? CheckedAt,
    DateTimeOffset? LastRunAt,
    DateTimeOffset? NextRunAt,
    string? Message)
{
    /// <summary>Stav, kdy server detail zálohy skrývá.</summary>
    public const string HiddenStatus = "hidden";

    /// <summary>Záloha je klientská — server detail skrývá.</summary>
    public static readonly BackupHealthDto Hidden = new(HiddenStatus, null, null, null, null, null, null);
}

/// <summary>Konfigurace monitoringu.</summary>
public sealed record MonitoringHealthDto(string Sentry)
{
    /// <summary>Monitoring je per-klient — server detail skrývá.</summary>
    public static readonly MonitoringHealthDto Hidden = new("hidden");
}

/// <summary>Klientská telemetrie v health: verze shellu, URL ke stažení a zda jsou
/// povoleny offline dokumenty.</summary>
public sealed record ClientHealthDto(
    string MinShellVersion,
    string LatestShellVersion,
    string DownloadBaseUrl,
    bool OfflineDocumentsEnabled);
