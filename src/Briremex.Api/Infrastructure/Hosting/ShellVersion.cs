namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>
/// Versions for the desktop shell: <c>major.minor.patch</c> with an optional <c>v</c>
/// prefix and an optional numeric <c>-N</c> suffix. A version without a suffix sorts after
/// any suffixed one with the same three components.
/// </summary>
public static class ShellVersion
{
    /// <summary>The canonical form: no <c>v</c> prefix, whatever the source wrote.</summary>
    public static string Clean(string version) =>
        version.Trim().TrimStart('v', 'V');

    public static bool TryParse(string? version, out (long Major, long Minor, long Patch, long Build) parsed)
    {
        parsed = default;
        if (string.IsNullOrWhiteSpace(version))
        {
            return false;
        }
        // Whitespace is trimmed, then every leading v or V: " vV1.2.3" becomes "1.2.3".
        var core = Clean(version);
        // The part after a dash is a numeric fourth component; without one the version
        // counts as the highest build of its core.
        var dash = core.IndexOf('-');
        var parts = (dash < 0 ? core : core[..dash]).Split('.');
        if (parts.Length != 3 || !long.TryParse(parts[0], out var a) || !long.TryParse(parts[1], out var b) || !long.TryParse(parts[2], out var c) || a < 0 || b < 0 || c < 0)
        {
            return false;
        }
        // long.MaxValue makes "1.2.3" sort after "1.2.3-7" and after any other suffix.
        var build = long.MaxValue;
        // "1.2.3-", "1.2.3-rc1" and "1.2.3-1-2" all fail, because everything after the first dash
        // must be one non-negative number.
        if (dash >= 0 && (!long.TryParse(core[(dash + 1)..], out build) || build < 0))
        {
            return false;
        }
        parsed = (a, b, c, build);
        return true;
    }

    public static int Compare((long Major, long Minor, long Patch, long Build) a, (long Major, long Minor, long Patch, long Build) b) =>
        a.Major != b.Major ? a.Major.CompareTo(b.Major)
        : a.Minor != b.Minor ? a.Minor.CompareTo(b.Minor)
        : a.Patch != b.Patch ? a.Patch.CompareTo(b.Patch)
        : a.Build.CompareTo(b.Build);

    /// <summary>
    /// Whichever version to judge installations by; a published version that wins is
    /// returned in its canonical form. Configured wins ties.
    /// </summary>
    public static string? Higher(string? configured, string? published)
    {
        // Unparsable or missing published: configured is returned as is, even when it is null or
        // unparsable too.
        if (!TryParse(published, out var p))
        {
            return configured;
        }
        if (!TryParse(configured, out var c))
        {
            return Clean(published!);
        }
        // Equal versions keep configured, in its original form, "v" included.
        return Compare(p, c) > 0 ? Clean(published!) : configured;
    }
}
