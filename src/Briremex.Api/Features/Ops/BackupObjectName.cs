using System.Globalization;
using System.Text.RegularExpressions;

namespace Briremex.Api.Features.Ops;

/// <summary>Názvy objektov záloh v úložisku:
/// <c>&lt;meno&gt;-&lt;yyyyMMdd&gt;-&lt;HHmmss&gt;.dump[.age][.sha256]</c>.</summary>
public static partial class BackupObjectName
{
    public const string DumpSuffix = ".dump";
    public const string EncryptedSuffix = ".dump.age";
    public const string ChecksumSuffix = ".sha256";

    /// <summary>
    /// The lazy name group lets names contain hyphens: the first split where the rest is a date, a
    /// time and a suffix wins. The time may have six digits or four, the older form.
    /// </summary>
    [GeneratedRegex(@"^(?<name>[A-Za-z0-9_]+(?:-[A-Za-z0-9_]+)*?)-(?<d>\d{8})-(?<t>\d{6}|\d{4})\.dump(?<age>\.age)?(?<sum>\.sha256)?$", RegexOptions.CultureInvariant)]
    private static partial Regex Pattern();

    /// <summary>Kľúč novej zálohy: prefix, meno a čas v UTC.</summary>
    public static string Build(string prefix, string namePrefix, DateTimeOffset at, bool encrypted) =>
        prefix + namePrefix + "-" + at.UtcDateTime.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) +
        (encrypted ? EncryptedSuffix : DumpSuffix);

    /// <summary>Názov objektu bez adresárov.</summary>
    public static string FileName(string key) => key[(key.LastIndexOf('/') + 1)..];

    /// <summary>Rozoznané zálohy – aj staré (<c>yyyyMMdd-HHmm</c>); nerozpoznaný názov → <c>null</c>.</summary>
    public static BackupObjectInfo? Parse(string key)
    {
        // Only the part after the last slash is matched, so the store prefix never affects
        // recognition.
        var m = Pattern().Match(FileName(key));
        if (!m.Success) return null;
        var t = m.Groups["t"].Value;
        // Four-digit times get seconds "00", so one format string parses both forms.
        if (t.Length == 4) t += "00";
        // AssumeUniversal with AdjustToUniversal yields a UTC value, which the zero offset below
        // requires; impossible values such as month 13 give null instead of throwing.
        if (!DateTime.TryParseExact(m.Groups["d"].Value + t, "yyyyMMddHHmmss", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var dt)) return null;
        return new BackupObjectInfo(key, new DateTimeOffset(dt, TimeSpan.Zero), m.Groups["age"].Success, m.Groups["sum"].Success);
    }
}

/// <summary>Záloha v úložisku – kľúč, čas z názvu, či je šifrovaná a či ide o súbor <c>.sha256</c>.</summary>
public sealed record BackupObjectInfo(string Key, DateTimeOffset Timestamp, bool Encrypted, bool IsChecksum)
{
    /// <summary>Kľúč zodpovedajúceho <c>.dump</c>/<c>.dump.age</c> (alebo samotný kľúč, ak nejde o <c>.sha256</c>).</summary>
    public string DumpKey => IsChecksum ? Key[..^BackupObjectName.ChecksumSuffix.Length] : Key;
}
