namespace Briremex.Api.Features.Ops;

/// <summary>Nastavenie zálohovania (sekcia <c>Backup</c>).
/// Príklad (hodnoty mimo git):
/// <code>
/// Backup__Enabled=true
/// Backup__Prefix=pg/
/// Backup__NamePrefix=briremex
/// Backup__AgeRecipient=age1...             (verejný recipient; súkromný kľúč zostáva mimo)
/// Backup__Spaces__Endpoint=https://fra1.digitaloceanspaces.com
/// Backup__Spaces__Bucket=briremex-backups
/// Backup__Spaces__Region=fra1
/// Backup__Spaces__Key=...
/// Backup__Spaces__Secret=...
/// Backup__Schedule__Enabled=false           (zapína denné zálohovanie v procese)
/// Backup__Schedule__DailyAt=02:30
/// Backup__Retention__DailyDays=35
/// Backup__Retention__MonthlyMonths=12
/// Backup__Retention__YearlyYears=10
/// Backup__Check__MaxAgeHours=26
/// Backup__Check__IntervalHours=1
/// </code></summary>
public sealed class BackupOptions
{
    /// <summary>Zálohy zapnuté (predvolene vypnuté).</summary>
    public bool Enabled { get; set; }

    /// <summary>Predpona kľúčov objektov v úložisku.</summary>
    public string Prefix { get; set; } = "pg/";

    /// <summary>Meno v názve dumpu.</summary>
    public string NamePrefix { get; set; } = "briremex";

    /// <summary>Age recipient (verejný kľúč, <c>age1...</c>); súkromný kľúč zostáva mimo.</summary>
    public string? AgeRecipient { get; set; }

    /// <summary>Povolí nešifrovaný <c>.dump</c>.</summary>
    public bool AllowUnencrypted { get; set; }

    /// <summary>Pracovný priečinok na dočasné súbory dumpu (predvolene systémový temp).</summary>
    public string? TempDir { get; set; }

    /// <summary>Cesta k <c>pg_dump</c>.</summary>
    public string PgDumpPath { get; set; } = "pg_dump";

    /// <summary>Cesta k <c>age</c>.</summary>
    public string AgePath { get; set; } = "age";

    /// <summary>
    /// This is a whole number of minutes. The default of 60 allows one hour.
    /// </summary>
    public int TimeoutMinutes { get; set; } = 60;

    public SpacesOptions Spaces { get; set; } = new();
    public ScheduleOptions Schedule { get; set; } = new();
    public RetentionOptions Retention { get; set; } = new();
    public CheckOptions Check { get; set; } = new();

    /// <summary>Nakonfigurované prístupové údaje k úložisku.</summary>
    public bool HasStore =>
        !string.IsNullOrWhiteSpace(Spaces.Endpoint) && !string.IsNullOrWhiteSpace(Spaces.Bucket) &&
        !string.IsNullOrWhiteSpace(Spaces.Key) && !string.IsNullOrWhiteSpace(Spaces.Secret);

    /// <summary>
    /// Key and Secret have no default, so HasStore stays false until both are set. Endpoint and
    /// Bucket defaults already pass its check, and only a blank override disables them.
    /// </summary>
    public sealed class SpacesOptions
    {
        public string? Key { get; set; }
        public string? Secret { get; set; }
        public string Endpoint { get; set; } = "https://fra1.digitaloceanspaces.com";
        public string Bucket { get; set; } = "briremex-backups";
        public string Region { get; set; } = "fra1";
    }

    public sealed class ScheduleOptions
    {
        /// <summary>
        /// This only takes effect together with Backup.Enabled. If either is false,
        /// BackupScheduleJob logs once and exits without scheduling anything.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>Denný čas (<c>čč:mm</c>) podľa <see cref="TimeZone"/>.</summary>
        public string DailyAt { get; set; } = BackupScheduleJob.DefaultTime;
        /// <summary>
        /// A blank value falls back to Europe/Bratislava, and an id the system does not know falls
        /// back to UTC. Both fallbacks come from BackupScheduleJob.Zone.
        /// </summary>
        public string TimeZone { get; set; } = "Europe/Bratislava";
    }

    public sealed class RetentionOptions
    {
        public int DailyDays { get; set; } = 35;
        public int MonthlyMonths { get; set; } = 12;
        public int YearlyYears { get; set; } = 10;
    }

    /// <summary>
    /// These are doubles, so fractional hours are allowed, e.g. 0.5 checks every half hour. The
    /// default MaxAgeHours of 26 leaves 2 hours of slack over a daily (24 h) backup.
    /// </summary>
    public sealed class CheckOptions
    {
        /// <summary>Ako často <c>BackupCheckJob</c> opätovne vyhodnocuje čerstvosť zálohy.</summary>
        public double IntervalHours { get; set; } = 1;

        /// <summary>Najväčší dovolený vek posledného dumpu.</summary>
        public double MaxAgeHours { get; set; } = 26;

        /// <summary>Oneskorenie prvého prechodu po štarte.</summary>
        public int InitialDelaySeconds { get; set; } = 30;
    }
}
