/*
 * Builds the request pipeline that splits traffic between the single-page app, mounted under the
 * configured path base (or at the root when that is empty), and an optional static marketing site
 * served from a directory beside it. Middleware runs in this order: forwarded headers and an
 * optional client-IP header, the bare-to-www redirect, the path base, security headers,
 * compression, and then one static-file branch each for the site and the app. Endpoints and a
 * fallback handle what no static file matched. A single SpaIndex instance holds the rendered
 * index.html and its inline-script hashes, and both the CSP callback and the HTML handlers read
 * from it. The marketing site exists only when a path base is set, because with an empty base
 * InApp counts every request as the app.
 */
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Briremex.Api.Features.Demo;

namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>Serves the app (under the path base) and the optional marketing site beside it.</summary>
public static class SiteHosting
{
    /// <summary>
    /// Maps file extensions to MIME types for files sent by the fallback through SendFileAsync.
    /// </summary>
    static readonly FileExtensionContentTypeProvider ContentTypes = new();

    public static WebApplication UseSiteHosting(this WebApplication app, HostingOptions hosting, DemoOptions demo, ClientOptions client)
    {
        if (hosting.BehindProxy)
        {
            ForwardedHeadersOptions forwarded = new()
            {
                ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto
            };
            // Emptying both lists lets X-Forwarded-For and X-Forwarded-Proto apply whatever the
            // immediate peer's address is; by default only loopback proxies are honoured.
            forwarded.KnownIPNetworks.Clear();
            forwarded.KnownProxies.Clear();
            app.UseForwardedHeaders(forwarded);

            if (!string.IsNullOrWhiteSpace(hosting.ClientIpHeader))
            {
                string header = hosting.ClientIpHeader.Trim();
                // Runs after the forwarded headers, so a parseable first value in the configured
                // header replaces the address they set, while an absent or unparseable value
                // leaves it unchanged.
                app.Use((HttpContext ctx, RequestDelegate next) =>
                {
                    if (IPAddress.TryParse(ctx.Request.Headers[header].FirstOrDefault()?.Trim(), out IPAddress? address))
                    {
                        ctx.Connection.RemoteIpAddress = address;
                    }

                    return next(ctx);
                });
            }
        }

        string? canonical = hosting.CanonicalHost?.Trim();
        if (!string.IsNullOrEmpty(canonical) && canonical.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
        {
            string bare = canonical[4..];
            app.Use(async (HttpContext ctx, Func<Task> next) =>
            {
                if (string.Equals(ctx.Request.Host.Host, bare, StringComparison.OrdinalIgnoreCase))
                {
                    // This runs before UsePathBase, so Request.Path still holds the full path; the
                    // second argument makes the redirect permanent (301).
                    ctx.Response.Redirect($"https://{canonical}{ctx.Request.PathBase}{ctx.Request.Path}{ctx.Request.QueryString}", true);
                    return;
                }

                await next();
            });
        }

        string pathBase = hosting.PathBase;
        if (pathBase.Length > 0)
        {
            // UsePathBase moves a matching prefix from Path into PathBase, and InApp relies on
            // this to tell app requests from site requests; requests without the prefix keep an
            // empty PathBase.
            app.UsePathBase(pathBase);
        }

        IFileProvider? siteFiles = SiteFileProvider(app, hosting, pathBase);
        // The runtime config is fixed at startup, and demoAutostart is true only when the demo is
        // enabled as well.
        SpaIndex spaIndex = new(app.Environment.WebRootFileProvider, pathBase, new
        {
            pathBase,
            demo = demo.Enabled,
            demoAutostart = demo.Enabled && demo.Autostart,
            version = AppVersion.Value
        });

        if (hosting.SecurityHeaders)
        {
            app.Use((HttpContext ctx, Func<Task> next) =>
            {
                // The policy is chosen per request: site pages get the fixed site policy, and app
                // requests get a CSP listing index.html's inline-script hashes, or none when the
                // file is missing. Reading the hashes may reload the file.
                SecurityHeaders.Apply(ctx, c =>
                {
                    if (!InApp(c, pathBase))
                    {
                        return SecurityHeaders.SitePolicy;
                    }

                    IReadOnlyList<string> hashes = spaIndex.Exists ? spaIndex.InlineScriptHashes : [];
                    return SecurityHeaders.AppPolicy(hashes);
                });
                return next();
            });
        }

        // Placed ahead of the static-file branches and endpoints so their responses can be
        // compressed.
        app.UseResponseCompression();

        if (siteFiles is not null)
        {
            // A UseWhen branch rejoins the main pipeline when no file matches, so unmatched site
            // paths still reach the endpoints and fallback.
            app.UseWhen(ctx => !InApp(ctx, pathBase), branch =>
            {
                branch.Use(async (HttpContext ctx, Func<Task> next) =>
                {
                    string path = ctx.Request.Path.Value ?? "";
                    // GET requests for /sk, /sk/ and /index.html get a permanent redirect to the
                    // site root, keeping the query string.
                    if (HttpMethods.IsGet(ctx.Request.Method)
                        && (path.Equals("/sk", StringComparison.OrdinalIgnoreCase)
                            || path.Equals("/sk/", StringComparison.OrdinalIgnoreCase)
                            || path.Equals("/index.html", StringComparison.OrdinalIgnoreCase)))
                    {
                        ctx.Response.Redirect($"/{ctx.Request.QueryString}", true);
                        return;
                    }

                    await next();
                });
                branch.UseStaticFiles(new StaticFileOptions
                {
                    FileProvider = siteFiles,
                    OnPrepareResponse = SetCacheHeaders
                });
            });
        }

        app.UseWhen(ctx => InApp(ctx, pathBase), branch =>
        {
            branch.Use(async (HttpContext ctx, Func<Task> next) =>
            {
                // Inside the app, /index.html returns the rendered copy with the injected config,
                // instead of the raw file that the static-file middleware below would send.
                if (HttpMethods.IsGet(ctx.Request.Method)
                    && ctx.Request.Path.Equals("/index.html", StringComparison.OrdinalIgnoreCase)
                    && spaIndex.Exists)
                {
                    await SendHtmlAsync(ctx, spaIndex.Html, 200);
                    return;
                }

                // A disallow-all robots.txt is generated only when the app sits at the root; with
                // a path base, /robots.txt falls outside the app and can come from the site files.
                if (pathBase.Length == 0 && HttpMethods.IsGet(ctx.Request.Method)
                    && ctx.Request.Path.Equals("/robots.txt", StringComparison.OrdinalIgnoreCase))
                {
                    await PlainAsync(ctx, 200, "User-agent: *\nDisallow: /\n");
                    return;
                }

                await next();
            });
            // With no FileProvider given, static files come from the web root, which is the same
            // place SpaIndex reads from.
            branch.UseStaticFiles(new StaticFileOptions { OnPrepareResponse = SetCacheHeaders });
        });

        // An unknown platform gets a 404 listing the supported names, and ExcludeFromDescription
        // keeps the route out of API descriptions.
        app.MapGet("/download/{platform}", (string platform) =>
        {
            string? url = client.Downloads.UrlFor(platform);
            if (url is not null)
            {
                return Results.Redirect(url);
            }

            return Results.Text("Neznáma platforma. Podporované: " + string.Join(", ", ClientDownloadOptions.Platforms) + ".",
                "text/plain; charset=utf-8", statusCode: 404);
        }).ExcludeFromDescription();

        app.MapGet("/.well-known/security.txt", (TimeProvider clock) =>
        {
            // Taking the time from the injected TimeProvider lets the Expires value be computed
            // against a controllable clock.
            string? text = SecurityTxt(hosting.SecurityContact, clock.GetUtcNow());
            if (text is null)
            {
                return Results.Text("Stránka sa nenašla.", "text/plain; charset=utf-8", statusCode: 404);
            }

            return Results.Text(text, "text/plain; charset=utf-8");
        }).ExcludeFromDescription();

        // Metadata limits the fallback to GET and HEAD. Unmatched /api paths get a JSON 404 rather
        // than SPA HTML.
        app.MapFallback(async ctx =>
        {
            if (ctx.Request.Path.StartsWithSegments("/api"))
            {
                ctx.Response.StatusCode = 404;
                await ctx.Response.WriteAsJsonAsync(new
                {
                    title = "Nenájdené",
                    status = 404,
                    detail = "Takýto koncový bod API neexistuje."
                });
                return;
            }

            if (InApp(ctx, pathBase))
            {
                // The bare path base, such as "/app?x=1", has an empty Path and is redirected
                // permanently to "/app/?x=1".
                if (pathBase.Length > 0 && !ctx.Request.Path.HasValue)
                {
                    ctx.Response.Redirect($"{pathBase}/{ctx.Request.QueryString}", true);
                    return;
                }

                // Any other app path, such as a client-side route, gets the index HTML with status
                // 200.
                if (spaIndex.Exists)
                {
                    await SendHtmlAsync(ctx, spaIndex.Html, 200);
                }
                else
                {
                    await PlainAsync(ctx, 404, "Frontend nie je zostavený (wwwroot/index.html chýba).");
                }

                return;
            }

            string path = ctx.Request.Path.Value ?? "/";
            // This runs only with a path base, since an empty base makes InApp match everything;
            // the site root then gets a temporary redirect to the app.
            if (siteFiles is null)
            {
                if (path == "/")
                {
                    ctx.Response.Redirect(pathBase + "/");
                }
                else
                {
                    await PlainAsync(ctx, 404, "Stránka sa nenašla.");
                }

                return;
            }

            // Directory-style URLs: "/about" redirects to "/about/" when about/index.html exists,
            // and "/about/" serves that file.
            if (!path.EndsWith('/'))
            {
                if (siteFiles.GetFileInfo(path + "/index.html").Exists)
                {
                    ctx.Response.Redirect($"{path}/{ctx.Request.QueryString}", true);
                    return;
                }
            }
            else
            {
                IFileInfo index = siteFiles.GetFileInfo(path + "index.html");
                if (index.Exists)
                {
                    await SendFileAsync(ctx, index, 200);
                    return;
                }
            }

            // Anything else gets the site's 404.html with status 404, or plain text when that file
            // is missing.
            IFileInfo notFound = siteFiles.GetFileInfo("404.html");
            if (notFound.Exists)
            {
                await SendFileAsync(ctx, notFound, 404);
            }
            else
            {
                await PlainAsync(ctx, 404, "Stránka sa nenašla.");
            }
        }).WithMetadata(new HttpMethodMetadata([HttpMethods.Get, HttpMethods.Head]));

        return app;
    }

    /// <summary>
    /// With an empty path base every request belongs to the app; otherwise only requests whose
    /// PathBase equals it, ignoring case, do.
    /// </summary>
    static bool InApp(HttpContext ctx, string pathBase) =>
        pathBase.Length == 0 || string.Equals(ctx.Request.PathBase.Value, pathBase, StringComparison.OrdinalIgnoreCase);

    static IFileProvider? SiteFileProvider(WebApplication app, HostingOptions hosting, string pathBase)
    {
        // The site needs both a path base and a SiteRoot. A relative root resolves against the
        // current directory, and a missing directory logs a warning and disables the site.
        if (pathBase.Length == 0 || string.IsNullOrWhiteSpace(hosting.SiteRoot))
        {
            return null;
        }

        string root = Path.GetFullPath(hosting.SiteRoot);
        if (Directory.Exists(root))
        {
            return new PhysicalFileProvider(root);
        }

        app.Logger.LogWarning("Hosting:SiteRoot {Root} does not exist – the marketing site is not served", root);
        return null;
    }

    /// <summary>
    /// Status and headers are set for HEAD as well, but the body is written only for other methods;
    /// no-cache makes browsers revalidate the page each time.
    /// </summary>
    static async Task SendHtmlAsync(HttpContext ctx, byte[] html, int status)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "text/html; charset=utf-8";
        ctx.Response.Headers.CacheControl = "no-cache";
        ctx.Response.Headers["X-Robots-Tag"] = "noindex";
        ctx.Response.ContentLength = html.Length;
        if (!HttpMethods.IsHead(ctx.Request.Method))
        {
            await ctx.Response.Body.WriteAsync(html, ctx.RequestAborted);
        }
    }

    static async Task SendFileAsync(HttpContext ctx, IFileInfo file, int status)
    {
        ctx.Response.StatusCode = status;
        // Type is looked up by extension, plain text/html gains a UTF-8 charset, and unknown
        // extensions fall back to application/octet-stream.
        ctx.Response.ContentType = ContentTypes.TryGetContentType(file.Name, out string? type)
            ? type == "text/html" ? "text/html; charset=utf-8" : type
            : "application/octet-stream";
        ctx.Response.Headers.CacheControl = "no-cache";
        ctx.Response.ContentLength = file.Length;
        if (!HttpMethods.IsHead(ctx.Request.Method))
        {
            await ctx.Response.SendFileAsync(file, ctx.RequestAborted);
        }
    }

    /// <summary>RFC 9116 security.txt; null when no usable contact is configured.</summary>
    public static string? SecurityTxt(string? contact, DateTimeOffset now)
    {
        // A contact that is empty after trimming, or that contains a control character such as a
        // newline that would start a new field, yields null and so a 404.
        contact = contact?.Trim();
        if (string.IsNullOrEmpty(contact) || contact.Any(char.IsControl))
        {
            return null;
        }

        // Date drops the time of day, so Expires is midnight UTC on the date 180 days after the
        // current UTC date.
        string expires = now.UtcDateTime.Date.AddDays(180).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return $"Contact: {contact}\nExpires: {expires}T00:00:00Z\nPreferred-Languages: sk, cs, en\n";
    }

    static async Task PlainAsync(HttpContext ctx, int status, string text)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "text/plain; charset=utf-8";
        await ctx.Response.WriteAsync(text, ctx.RequestAborted);
    }

    /// <summary>
    /// Checks run in order: .html gets no-cache; /assets/, /fonts/ and ?v= CSS or JS get one
    /// immutable year (31536000 s); images and icons get 30 days (2592000 s); everything else gets
    /// 600 s. For example, "/app.js?v=3" is immutable, but "/sw.js?v=3" gets 600 s.
    /// </summary>
    static void SetCacheHeaders(StaticFileResponseContext c)
    {
        HttpRequest request = c.Context.Request;
        string path = request.Path.Value ?? "";
        IHeaderDictionary headers = c.Context.Response.Headers;
        bool versioned = request.Query.ContainsKey("v")
                         && (path.EndsWith(".css", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".js", StringComparison.OrdinalIgnoreCase))
                         && !path.EndsWith("/sw.js", StringComparison.OrdinalIgnoreCase);

        if (path.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
        {
            headers.CacheControl = "no-cache";
            return;
        }

        if (path.StartsWith("/assets/", StringComparison.OrdinalIgnoreCase)
            || path.StartsWith("/fonts/", StringComparison.OrdinalIgnoreCase)
            || versioned)
        {
            headers.CacheControl = "public, max-age=31536000, immutable";
            return;
        }

        if (path.StartsWith("/img/", StringComparison.OrdinalIgnoreCase) || IsIcon(path))
        {
            headers.CacheControl = "public, max-age=2592000";
            return;
        }

        headers.CacheControl = "public, max-age=600";
    }

    static bool IsIcon(string path) =>
        path.EndsWith(".ico", StringComparison.OrdinalIgnoreCase)
        || path.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
        || path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)
        || path.EndsWith(".webp", StringComparison.OrdinalIgnoreCase);
}

/// <summary>The built index.html with the runtime config injected; reloaded when the file changes.</summary>
public sealed partial class SpaIndex(IFileProvider webRoot, string pathBase, object runtimeConfig)
{
    /// <summary>
    /// Web defaults give camelCase property names in the injected JSON.
    /// </summary>
    static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Guards reloads so that _html, _scriptHashes and _loadedStamp change together.
    /// </summary>
    readonly object _gate = new();
    DateTimeOffset _loadedStamp;
    byte[]? _html;
    IReadOnlyList<string> _scriptHashes = [];

    /// <summary>
    /// Checks the file on every call, without caching; callers test it before reading Html or
    /// InlineScriptHashes, because Load throws when the file is missing.
    /// </summary>
    public bool Exists => webRoot.GetFileInfo("index.html").Exists;

    public byte[] Html => Load()._html!;

    /// <summary>CSP hashes of the inline scripts in index.html.</summary>
    public IReadOnlyList<string> InlineScriptHashes => Load()._scriptHashes;

    SpaIndex Load()
    {
        IFileInfo file = webRoot.GetFileInfo("index.html");
        if (!file.Exists)
        {
            throw new FileNotFoundException("wwwroot/index.html – the frontend is not built");
        }

        lock (_gate)
        {
            // Reuses the cache only while the file's LastModified equals the stamp from the last
            // load, so any change of time, even an earlier one, triggers a reload.
            if (_html is not null && file.LastModified == _loadedStamp)
            {
                return this;
            }

            using StreamReader reader = new(file.CreateReadStream(), Encoding.UTF8);
            string source = reader.ReadToEnd();
            _html = Encoding.UTF8.GetBytes(Render(source));
            // Hashes come from the unrendered source. Blank bodies are skipped, duplicates are
            // removed, and each hash is formatted as a CSP source 'sha256-<base64>'.
            _scriptHashes = InlineScripts().Matches(source)
                .Select(m => m.Groups["body"].Value)
                .Where(body => body.Trim().Length > 0)
                .Select(body => "'sha256-" + Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(body))) + "'")
                .Distinct()
                .ToList();
            _loadedStamp = file.LastModified;
            return this;
        }
    }

    string Render(string source)
    {
        // The config is serialized again on every reload, not once per instance.
        string json = JsonSerializer.Serialize(runtimeConfig, JsonOptions);
        // The base href and config script go right after the opening head tag, or at the very
        // start when there is none. A path base of "/app" gives <base href="/app/">, and an empty
        // one gives "/".
        string injected = $"\n    <base href=\"{pathBase}/\">\n    <script type=\"application/json\" id=\"briremex-config\">{json}</script>";
        Match head = HeadTag().Match(source);
        if (!head.Success)
        {
            return injected + source;
        }

        return source.Insert(head.Index + head.Length, injected);
    }

    [GeneratedRegex("<head[^>]*>", RegexOptions.IgnoreCase)]
    private static partial Regex HeadTag();

    /// <summary>
    /// Matches script elements without a src whose type is absent or a JavaScript type, which skips
    /// JSON blocks such as the injected config. The lazy body stops at the first &lt;/script&gt;,
    /// and Singleline lets it span lines.
    /// </summary>
    [GeneratedRegex("<script(?![^>]*\\bsrc\\s*=)(?![^>]*\\btype\\s*=\\s*[\"']?(?:application/(?!javascript|ecmascript)|text/(?!javascript)))[^>]*>(?<body>.*?)</script>", RegexOptions.IgnoreCase | RegexOptions.Singleline)]
    private static partial Regex InlineScripts();
}
