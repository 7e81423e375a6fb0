/*
 * Turns a backup bucket listing into a health verdict. A disabled backup or a failed listing
 * returns early. Otherwise the newest timestamp among parsed, non-checksum object names is
 * compared with the age limit.
 */
using System.Globalization;

namespace Briremex.Api.Features.Ops;

/// <summary>
/// Evaluace zdraví stavu záloh (čistá logika nad seznamem objektů).
/// </summary>
public static class BackupStatus
{
    /// <summary>
    /// Vyhodnotí stav zálohy z klíčů objektů v úložišti.
    /// </summary>
    public static BackupStatusInfo Evaluate(
        bool enabled, IEnumerable<string> keys, DateTimeOffset now, TimeSpan maxAge, string? listError = null)
    {
        if (!enabled)
            return new BackupStatusInfo(BackupHealth.Missing, null, now, "Backup:Enabled = false");
        // The listing error is checked before the keys are enumerated, so the keys are never read
        // once listing has failed.
        if (listError != null)
            return new BackupStatusInfo(BackupHealth.Error, null, now,
                "listing the backup bucket failed: " + listError);

        DateTimeOffset? latest = null;
        foreach (var key in keys)
        {
            var o = BackupObjectName.Parse(key);
            // Keys that do not parse and checksum objects do not count as backups.
            if (o == null || o.IsChecksum)
                continue;
            if (!latest.HasValue || o.Timestamp > latest.Value)
                latest = o.Timestamp;
        }

        if (!latest.HasValue)
            return new BackupStatusInfo(BackupHealth.Empty, null, now, "no backup object found");

        var age = now - latest.Value;
        // An age exactly equal to maxAge still counts as Ok. For example, a backup 25.5 h old with
        // a 24 h limit is Stale, with the message "25.5 h old (limit 24 h)".
        return age <= maxAge
            ? new BackupStatusInfo(BackupHealth.Ok, latest, now)
            : new BackupStatusInfo(BackupHealth.Stale, latest, now,
                string.Create(CultureInfo.InvariantCulture,
                    $"latest backup is {age.TotalHours:0.0} h old (limit {maxAge.TotalHours:0} h)"));
    }
}
