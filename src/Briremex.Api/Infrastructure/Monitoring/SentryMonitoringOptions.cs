/*
 * Holds the backend's Sentry settings and decides whether monitoring is on: IsEnabled requires a
 * DSN that passes DsnProblem. It also picks the environment name and the release, using
 * AppVersion.Value when no release is configured.
 */
using Briremex.Api.Infrastructure.Hosting;

namespace Briremex.Api.Infrastructure.Monitoring;

/// <summary>Sentry settings of the backend (<c>Sentry</c>).</summary>
public sealed class SentryMonitoringOptions
{
    public string? Dsn { get; set; }

    public string? Environment { get; set; }

    public string? Release { get; set; }

    public double SampleRate { get; set; } = 1.0;

    public double TracesSampleRate { get; set; }

    public bool Debug { get; set; }

    public bool AttachStacktrace { get; set; } = true;

    public int ClientErrorsPerMinute { get; set; } = 60;

    /// <summary>
    /// A DSN that is present but malformed leaves monitoring off instead of failing.
    /// </summary>
    public bool IsEnabled => !string.IsNullOrWhiteSpace(Dsn) && DsnProblem(Dsn) is null;

    public static string? DsnProblem(string? dsn)
    {
        if (string.IsNullOrWhiteSpace(dsn)) return "DSN je prázdne";
        if (!Uri.TryCreate(dsn.Trim(), UriKind.Absolute, out var uri) || uri.Scheme is not ("https" or "http"))
            return "DSN nie je absolútna http(s) adresa";
        if (string.IsNullOrEmpty(uri.UserInfo))
            return "DSN nemá verejný kľúč pred @";
        // Trailing slashes are trimmed first, so "…/42/" is accepted too.
        var project = uri.AbsolutePath.TrimEnd('/').Split('/').LastOrDefault();
        if (string.IsNullOrEmpty(project) || !project.All(char.IsAsciiDigit))
            return "DSN nekončí číselným id projektu";
        return null;
    }

    /// <summary>
    /// An explicit setting wins; otherwise Development maps to "development", and any other host
    /// environment maps to "demo" or "production" depending on demoEnabled.
    /// </summary>
    public string ResolveEnvironment(string hostEnvironmentName, bool demoEnabled)
    {
        if (!string.IsNullOrWhiteSpace(Environment)) return Environment.Trim();
        if (string.Equals(hostEnvironmentName, "Development", StringComparison.OrdinalIgnoreCase))
            return "development";
        return demoEnabled ? "demo" : "production";
    }

    public string ResolveRelease() => !string.IsNullOrWhiteSpace(Release) ? Release.Trim() : AppVersion.Value;
}
