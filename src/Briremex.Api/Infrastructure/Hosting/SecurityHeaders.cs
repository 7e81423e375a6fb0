using Microsoft.Extensions.Primitives;

namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>
/// Response headers applied to every response the backend serves; HTML documents also
/// get a content security policy. Inline scripts are allowed by exact hash
/// (<see cref="AppPolicy"/>), never by origin.
/// </summary>
public static class SecurityHeaders
{
    /// <summary>Restricts a document's own resources and framing to our own host.</summary>
    public const string SitePolicy =
        "default-src 'self'; script-src 'self'; style-src 'self'; font-src 'self'; " +
        "img-src 'self' data:; connect-src 'self'; object-src 'none'; " +
        "base-uri 'self'; form-action 'self'; frame-ancestors 'none'";

    /// <summary>
    /// The API documentation pages load their scripts and styles from elsewhere, so only
    /// framing, plugins and the base URI are restricted there.
    /// </summary>
    public const string DocsPolicy =
        "frame-ancestors 'none'; object-src 'none'; base-uri 'self'";

    /// <summary>
    /// This is a case-insensitive prefix match on the raw path, so "/openapi.json" and
    /// "/api/docs/index.html" also get DocsPolicy.
    /// </summary>
    private static readonly string[] DocsPrefixes = ["/api/docs", "/openapi"];

    /// <summary>
    /// The policy for the app's HTML documents: inline scripts run only when their hash is
    /// among <paramref name="inlineScriptHashes"/>.
    /// </summary>
    public static string AppPolicy(IEnumerable<string> inlineScriptHashes) =>
        string.Join("; ",
            "default-src 'self'",
            ("script-src 'self' " + string.Join(' ', inlineScriptHashes)).TrimEnd(),
            "style-src 'self' 'unsafe-inline'",
            "img-src 'self' data: blob:",
            "font-src 'self' data:",
            "connect-src 'self' ipc: http://ipc.localhost",
            "object-src 'self' blob:",
            "frame-src 'self' blob:",
            "worker-src 'self' blob:",
            "base-uri 'self'",
            "form-action 'self'",
            "frame-ancestors 'none'");

    /// <summary>Adds the security headers to the response when it starts.</summary>
    /// <param name="ctx">The current request.</param>
    /// <param name="policyFor">Builds a document page's policy from the request, so the per-app inline-script hashes apply.</param>
    public static void Apply(HttpContext ctx, Func<HttpContext, string> policyFor) =>
        ctx.Response.OnStarting(static state =>
        {
            // The state tuple lets the callback stay static with no captures. Its shape must match
            // the (ctx, policyFor) pair passed below.
            var (c, policyFor) = ((HttpContext, Func<HttpContext, string>))state;
            var headers = c.Response.Headers;
            headers["X-Content-Type-Options"] = "nosniff";
            headers["Referrer-Policy"] = "strict-origin-when-cross-origin";
            // HSTS goes only on https answers, since browsers ignore it over plain http. 31536000
            // seconds is 365 days.
            if (c.Request.IsHttps)
            {
                headers["Strict-Transport-Security"] = "max-age=31536000; includeSubDomains";
            }
            // The content type is read here, inside OnStarting, because it is only final once
            // headers are about to be sent. At Apply time it is usually still unset.
            var isDocument = c.Response.ContentType?.StartsWith(
                "text/html", StringComparison.OrdinalIgnoreCase) == true;
            var path = c.Request.Path.Value ?? "";
            if (isDocument)
            {
                // For docs paths policyFor is never called, so app hashes never reach those pages.
                headers["Content-Security-Policy"] = DocsPrefixes.Any(p => path.StartsWith(p, StringComparison.OrdinalIgnoreCase))
                    ? DocsPolicy
                    : policyFor(c);
                // Specific to framing documents the backend serves itself: a frameable login
                // or consent form would be an invisible-click target for altering stored data.
                headers["X-Frame-Options"] = "DENY";
                // Empty allow-lists switch these features off for the document and any frame it
                // embeds.
                headers["Permissions-Policy"] = "camera=(), microphone=(), geolocation=()";
                // Opener isolation still lets popups the page opens keep their link to it.
                headers["Cross-Origin-Opener-Policy"] = "same-origin-allow-popups";
            }
            return Task.CompletedTask;
        }, (ctx, policyFor));
}
