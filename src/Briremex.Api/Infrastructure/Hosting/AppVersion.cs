/*
 * Works out the running application's version string once and parses it as a date-based release
 * tag. Resolve tries the APP_VERSION environment variable, then the assembly's informational
 * version, then the three-part assembly version, and finally "dev". Parse accepts an optional "v",
 * a year.month.day date and an optional "-N" build number, and falls back to a record with no date
 * when the text doesn't fit.
 */
using System.Reflection;
using System.Text.RegularExpressions;

namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>Version of the running application and its parsed form.</summary>
public static class AppVersion
{
    /// <summary>
    /// Only checks the shape; Parse rejects calendar-invalid dates afterwards.
    /// </summary>
    private static readonly Regex Tag = new(@"^v?(\d{4})\.(\d{1,2})\.(\d{1,2})(?:-(\d+))?$",
        RegexOptions.CultureInvariant);

    public static readonly string Value = Resolve();

    /// <summary>
    /// Static fields initialise in textual order, so Value is resolved before it is parsed here.
    /// </summary>
    public static readonly VersionInfo Info = Parse(Value);

    private static string Resolve()
    {
        var env = Environment.GetEnvironmentVariable("APP_VERSION");
        if (!string.IsNullOrWhiteSpace(env)) return env.Trim();

        var informational = typeof(AppVersion).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informational)) return informational.Trim();

        return typeof(AppVersion).Assembly.GetName().Version?.ToString(3) ?? "dev";
    }

    public sealed record VersionInfo(string Value, DateOnly? Date, int? Build)
    {
        /// <summary>
        /// Parse sets Build to 1 when there is no "-N" suffix, so every valid date tag counts as a
        /// release except an explicit "-0".
        /// </summary>
        public bool IsReleaseTag => Date is not null && Build.GetValueOrDefault() >= 1;
    }

    public static VersionInfo Parse(string value)
    {
        var match = Tag.Match(value.Trim());
        // The original, untrimmed text is kept as Value even though the trimmed text was matched.
        if (!match.Success) return new VersionInfo(value, null, null);

        var year = int.Parse(match.Groups[1].ValueSpan);
        var month = int.Parse(match.Groups[2].ValueSpan);
        var day = int.Parse(match.Groups[3].ValueSpan);
        // A month of 13, or a day of 30 in month 2, yields a record without a date rather than
        // throwing.
        if (month is < 1 or > 12 || day < 1 || day > DateTime.DaysInMonth(year, month))
            return new VersionInfo(value, null, null);

        return new VersionInfo(value, new DateOnly(year, month, day),
            match.Groups[4].Success ? int.Parse(match.Groups[4].ValueSpan) : 1);
    }
}
