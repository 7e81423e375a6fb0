namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>
/// How the backend discovers it is behind the shared reverse proxy. Each path prefix
/// (a per-app pathBase such as /briremex) and every absolute URL the backend hands back
/// must match the address users actually reach. Name the proxy's client-address
/// header here so login attempts are bucketed per client rather than sharing one
/// bucket for the whole proxy's address.
/// </summary>
public class HostingOptions
{
    /// <summary>
    /// This names the header the shared proxy fills with the client's address.
    /// </summary>
    public string? ClientIpHeader { get; set; } = "DO-Connecting-IP";

    /// <summary>Mounted prefix, e.g. "/briremex"; blank when the backend owns the origin.</summary>
    public string? AppPathBase { get; set; }

    /// <summary>
    /// The single canonical web origin, e.g. "https://www.site.example". Emailed links,
    /// share targets and request redirects are built from it rather than from
    /// whatever host a request happened to arrive on.
    /// Unset falls back to the request's own base URL.
    /// </summary>
    public string? SiteRoot { get; set; }

    public string? CanonicalHost { get; set; }

    public bool BehindProxy { get; set; }

    /// <summary>"AppPathBase" with a single leading slash and no trailing one; blank when unset.</summary>
    public string PathBase
    {
        get
        {
            // For example, " /briremex/ " becomes "/briremex", while "/", blank or null become "".
            // Each read recomputes the value from AppPathBase.
            var trimmed = (AppPathBase ?? "").Trim().Trim('/');
            return trimmed.Length == 0 ? "" : "/" + trimmed;
        }
    }

    /// <summary>Default security headers (CSP, HSTS, framing). False disables them.</summary>
    public bool SecurityHeaders { get; set; } = true;

    /// <summary>Login requests allowed per client per minute across all logins, 0 disables it.</summary>
    public int LoginAttemptsPerMinute { get; set; } = 60;

    /// <summary>Consecutive password failures allowed for one address inside the failure window, 0 disables it.</summary>
    public int SignInFailuresPerAddress { get; set; } = 10;

    /// <summary>
    /// The window over which SignInFailuresPerAddress is counted.
    /// </summary>
    public int SignInFailureWindowMinutes { get; set; } = 15;

    /// <summary>Password failures allowed out per client per minute, for any address, 0 disables it.</summary>
    public int SignInFailuresPerIpPerMinute { get; set; } = 10;

    /// <summary>A link is mailed at most this many times per address inside the window, 0 disables it.</summary>
    public int LinkMailsPerAddress { get; set; } = 5;

    /// <summary>
    /// The window over which LinkMailsPerAddress is counted.
    /// </summary>
    public int LinkMailWindowMinutes { get; set; } = 15;

    /// <summary>Link mails a client may cause per hour across all addresses, 0 disables it.</summary>
    public int LinkMailsPerIpPerHour { get; set; } = 30;

    /// <summary>Client error reports accepted per minute, 0 disables it.</summary>
    public int ClientErrorsPerMinute { get; set; } = 30;

    /// <summary>API-key requests a minute per key, read-only and admin alike, 0 disables it.</summary>
    public int ApiKeyRequestsPerMinute { get; set; } = 600;

    /// <summary>Answers taking at least this long are logged as slow, 0 disables it.</summary>
    public int SlowRequestMs { get; set; } = 3000;

    /// <summary>Mailto address for the RFC 9116 security.txt served below /.well-known/.</summary>
    public string SecurityContact { get; set; } = "mailto:security@site.example";
}
