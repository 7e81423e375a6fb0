using System.Text.Json;

namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>
/// The version of the latest shell release, read from the release's own published update
/// manifest (<c>latest.json</c> beside the installers) rather than from
/// <see cref="ClientOptions.LatestShellVersion"/> in config. A new release is picked up
/// without a config change or a restart; the config value is the fallback while the
/// manifest is unreachable or unset.
/// </summary>
/// <remarks>
/// Separate from the shell's own auto-updater: this number is used to flag an outdated
/// client installation.
/// </remarks>
public sealed class ShellReleaseManifest
{
    /// <summary>
    /// The named HttpClient must be registered under this same name for its settings to apply.
    /// </summary>
    public const string HttpClientName = "shell-manifest";

    /// <summary>How long a read is reused before the manifest is fetched again.</summary>
    public static readonly TimeSpan CacheFor = TimeSpan.FromMinutes(10);

    /// <summary>Shorter, so a release that went out announces itself without a restart.</summary>
    public static readonly TimeSpan RetryAfterFailure = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Ceiling for one manifest fetch, so a silent host cannot hold a read open for long.
    /// </summary>
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);

    /// <summary>Let an answer that is (almost) already in hand announce a release in the same probe.</summary>
    public static readonly TimeSpan HealthWait = TimeSpan.FromMilliseconds(250);

    private readonly ClientOptions options;
    private readonly IHttpClientFactory httpFactory;
    private readonly ILogger<ShellReleaseManifest> log;
    private readonly TimeProvider time;

    private readonly object gate = new();
    /// <summary>
    /// MinValue makes the very first call start a read.
    /// </summary>
    private DateTimeOffset validUntil = DateTimeOffset.MinValue;
    private Task<string?>? pending;
    /// <summary>
    /// A failed read leaves this untouched, so the last good version survives outages.
    /// </summary>
    private string? lastVersion;

    public ShellReleaseManifest(
        ClientOptions options,
        IHttpClientFactory httpFactory,
        ILogger<ShellReleaseManifest> log,
        TimeProvider time)
    {
        this.options = options;
        this.httpFactory = httpFactory;
        this.log = log;
        this.time = time;
        // This is resolved once, so a later change to BaseUrl does not move the manifest for this
        // instance.
        ManifestUrl = ManifestUrlFor(options.Downloads.BaseUrl);
    }

    /// <summary>
    /// The update manifest's address: <c>latest.json</c> in the same place the installers
    /// live, so the two always move together when <see cref="ClientDownloadOptions.BaseUrl"/>
    /// is repointed (a mirror, a CDN). Null where <see cref="ClientDownloadOptions.BaseUrl"/>
    /// is blank, is the default, or does not resolve to https.
    /// </summary>
    public Uri? ManifestUrl { get; }

    public static Uri? ManifestUrlFor(string? baseUrl)
    {
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            return null;
        }
        // This normalizes the same way as NormalizedBaseUrl, so the default without its trailing
        // slash still counts as the default.
        var baseWithSlash = baseUrl.Trim().TrimEnd('/') + "/";
        if (string.Equals(
                baseWithSlash,
                ClientDownloadOptions.DefaultBaseUrl,
                StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return Uri.TryCreate(baseWithSlash + "latest.json", UriKind.Absolute, out var url)
            && url.Scheme == Uri.UriSchemeHttps
            ? url
            : null;
    }

    /// <summary>
    /// The version to judge installations against: the published manifest wherever it says
    /// something and is the newer of the two, otherwise the configured value. Waits at most
    /// <see cref="HealthWait"/> for the network; a reader that does not find a fresh answer
    /// by then gets the last one.
    /// </summary>
    public async Task<string?> LatestShellVersionAsync(CancellationToken ct)
    {
        string? published;
        try
        {
            // Cancellation of ct surfaces here from WaitAsync. The shared read itself keeps
            // running.
            published = await PublishedVersionAsync(ct);
        }
        catch (OperationCanceledException)
        {
            // The reader is gone; the configured value stands.
            published = null;
        }
        // Published is null when the manifest is off, not yet answered, or the caller cancelled.
        return ShellVersion.Higher(options.LatestShellVersion, published);
    }

    /// <summary>
    /// The version last read from the manifest, starting a read when the cache has gone
    /// stale. Waits briefly for the read, so a fresh answer can be returned right away.
    /// </summary>
    public async Task<string?> PublishedVersionAsync(CancellationToken ct)
    {
        if (ManifestUrl is null)
        {
            return null;
        }
        Task<string?> read;
        lock (gate)
        {
            // Within the window this returns the cached value, even when the last read failed and
            // lastVersion is older or null.
            if (time.GetUtcNow() < validUntil)
            {
                return lastVersion;
            }
            // Concurrent callers join the read already in flight.
            if (pending is null || pending.IsCompleted)
            {
                // ReadAsync starts under the lock. Monitor is re-entrant, so if it completed
                // synchronously its own lock on gate would not deadlock.
                pending = ReadAsync(ManifestUrl);
            }
            read = pending;
        }
        // A finished read needs no wait.
        if (!read.IsCompleted)
        {
            try
            {
                // The read is shared: whoever gives up still leaves it running for the
                // next caller.
                await read.WaitAsync(HealthWait, ct);
            }
            catch (TimeoutException)
            {
                // Not ready in time; the next caller simply gets it then.
            }
        }
        // This returns the shared lastVersion rather than the read's result, so a timed-out caller
        // gets the previous value.
        lock (gate)
        {
            return lastVersion;
        }
    }

    private async Task<string?> ReadAsync(Uri url)
    {
        // Null marks a failed or invalid read.
        string? version = null;
        try
        {
            // A ceiling of its own rather than a client-wide one: a wide timeout set
            // there would silently apply to every read made with the client.
            using var cts = new CancellationTokenSource(Timeout);
            var http = httpFactory.CreateClient(HttpClientName);
            using var res = await http.GetAsync(url, cts.Token);
            if (!res.IsSuccessStatusCode)
            {
                log.LogInformation("Shell manifest {Url} answered {Status}; latestShellVersion stays as configured", url, (int)res.StatusCode);
            }
            else
            {
                // Malformed JSON throws here and is handled by the catch below.
                using var doc = JsonDocument.Parse(await res.Content.ReadAsStringAsync(cts.Token));
                var raw = doc.RootElement.ValueKind == JsonValueKind.Object
                    && doc.RootElement.TryGetProperty("version", out var el)
                    && el.ValueKind == JsonValueKind.String
                        ? el.GetString()
                        : null;
                if (ShellVersion.TryParse(raw, out _))
                {
                    version = ShellVersion.Clean(raw!);
                }
                else
                {
                    log.LogWarning("Shell manifest {Url} has no valid version", url);
                }
            }
        }
        catch (Exception ex)
        {
            // Only the exception type is logged, not its message.
            log.LogInformation("Shell manifest {Url} could not be read ({Error}); latestShellVersion stays as configured", url, ex.GetType().Name);
        }
        lock (gate)
        {
            // A failure never clears an earlier good version.
            if (version is not null)
            {
                lastVersion = version;
            }
            // For example, a success at time t is cached until t+10 min, while a failure is
            // retried after t+2 min.
            validUntil = time.GetUtcNow() + (version is not null ? CacheFor : RetryAfterFailure);
            // Returning lastVersion keeps the task's result identical to what waiting callers
            // read.
            return lastVersion;
        }
    }
}
