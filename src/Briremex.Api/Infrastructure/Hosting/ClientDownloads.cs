namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>
/// Where the desktop-shell installers and their auto-update manifests live,
/// i.e. the <c>shell-latest</c> release of the downloads repository. The backend links each
/// button to the asset itself rather than to the page: every GitHub release lays its assets
/// out at <c>/releases/download/&lt;tag&gt;/&lt;asset&gt;</c>, so the links hold across
/// releases until <c>BaseUrl</c> moves. The platform asset table is <see cref="Assets"/>.
/// </summary>
public class ClientDownloadOptions
{
    /// <summary>
    /// ShellReleaseManifest compares its base URL against this exact value, so while BaseUrl is
    /// left at the default no manifest is fetched. The trailing slash is needed for that comparison
    /// to match.
    /// </summary>
    public const string DefaultBaseUrl =
        "https://downloads.example/releases/download/shell-latest/";

    public const string DefaultPage = "https://www.site.example/stiahnut/";

    /// <summary>Root of the asset URLs. May point elsewhere (a CDN, a mirror).</summary>
    public string BaseUrl { get; set; } = DefaultBaseUrl;

    /// <summary>
    /// The download landing page, linked for known platforms that ship no installer.
    /// </summary>
    public string Page { get; set; } = DefaultPage;

    /// <summary>
    /// Per-platform overrides for a build that is hosted elsewhere. Each always wins over
    /// <see cref="BaseUrl"/>, so mirroring one platform never has to mirror the rest.
    /// </summary>
    public string? Windows { get; set; }

    public string? Macos { get; set; }

    /// <summary>The Intel-64 macOS disk image, alongside the Apple-Silicon <see cref="Macos"/>.</summary>
    public string? MacosIntel { get; set; }

    public string? Linux { get; set; }

    public string? Android { get; set; }

    public string? Ios { get; set; }

    /// <summary><see cref="BaseUrl"/> with exactly one trailing slash, so an asset name
    /// concatenates cleanly whether or not the configured value carries one.</summary>
    public string NormalizedBaseUrl =>
        (string.IsNullOrWhiteSpace(BaseUrl) ? DefaultBaseUrl : BaseUrl.Trim()).TrimEnd('/') + "/";

    public string NormalizedPage =>
        string.IsNullOrWhiteSpace(Page) ? DefaultPage : Page.Trim();

    /// <summary>
    /// The platform ids <see cref="UrlFor"/> knows.
    /// </summary>
    public static readonly string[] Platforms = ["windows", "macos", "macos-intel", "linux", "android", "ios"];

    /// <summary>
    /// Release asset per platform, relative to <see cref="BaseUrl"/>. Plain names, not the
    /// versioned artifact names on purpose: the latter embed the version and
    /// would break on every release.
    /// </summary>
    private static readonly Dictionary<string, string> Assets = new()
    {
        ["windows"] = "briremex-si_x64-setup.exe",
        ["macos"] = "briremex-si_aarch64.dmg",
        ["macos-intel"] = "briremex-si_x64.dmg",
        ["linux"] = "briremex-si_amd64.AppImage",
    };

    /// <summary>
    /// The direct URL of a platform's installer, reading the per-platform override before
    /// the asset table. A known platform without an installer (android, ios) gets the
    /// landing page; an unknown platform gets null.
    /// </summary>
    /// <param name="platform">A value from <see cref="Platforms"/> (case-insensitive).</param>
    public string? UrlFor(string platform)
    {
        // A null platform throws here. Trimming and lowercasing lets " Windows" and "MACOS" hit
        // the same keys as the table.
        var key = platform.Trim().ToLowerInvariant();
        var configured = key switch
        {
            "windows" => Windows,
            "macos" => Macos,
            "macos-intel" => MacosIntel,
            "linux" => Linux,
            "android" => Android,
            "ios" => Ios,
            _ => null,
        };
        // An override is returned as the whole URL, trimmed only. It is never joined to BaseUrl,
        // so it must be absolute.
        if (!string.IsNullOrWhiteSpace(configured)) return configured.Trim();
        return Assets.TryGetValue(key, out var asset)
            ? NormalizedBaseUrl + asset
            : Platforms.Contains(key) ? NormalizedPage : null;
    }
}
