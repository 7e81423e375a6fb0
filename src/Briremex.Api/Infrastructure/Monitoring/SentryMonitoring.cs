/*
 * Sets up the backend's Sentry options and removes personal data from everything sent. Configure
 * registers BeforeSend and BeforeBreadcrumb. BeforeSend drops expected errors and runs Scrub,
 * which limits headers, strips query strings and cookies, and rewrites messages, exceptions,
 * fingerprints, extras and tags through ScrubText. ClientErrorEvent builds an event from a browser
 * error report and scrubs each piece of text as it goes in. ScrubText replaces e-mail addresses,
 * cuts off URL queries and masks IBANs.
 */
using System.IO;
using System.Net.Sockets;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Briremex.Api.Features.ClientErrors;
using Briremex.Api.Infrastructure.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Sentry;
using Sentry.AspNetCore;
using Sentry.Extensions.Logging;
using Sentry.Extensibility;
using Sentry.Protocol;

namespace Briremex.Api.Infrastructure.Monitoring;

/// <summary>Sentry configuration of the backend and anonymisation of the events it sends.</summary>
public static partial class SentryMonitoring
{
    public const string EmailPlaceholder = "[e-mail]";

    public const string ClientErrorLogger = "client-errors";

    /// <summary>
    /// Length cap for tag values and for the stack frame used as the exception type.
    /// </summary>
    private const int MaxTag = 200;

    /// <summary>
    /// Allowlist, compared case-insensitively, and Scrub removes every other request header.
    /// </summary>
    public static readonly string[] KeptHeaders =
    [
        "Host", "User-Agent", "Accept", "Accept-Language", "Content-Type", "Content-Length", "Origin", "Referer",
        "X-Company-Id", "X-Request-Id"
    ];

    /// <summary>
    /// Logger categories use full type names, so these match log breadcrumbs from the two types.
    /// </summary>
    public static readonly string[] DroppedBreadcrumbCategories =
    [
        typeof(Briremex.Api.Features.CompanyPurgeJob).FullName!,
        typeof(ClientErrorsModule).FullName!
    ];

    public static void Configure(SentryAspNetCoreOptions o, SentryMonitoringOptions opts,
        string environment, string release)
    {
        o.Dsn = opts.Dsn.Trim();
        o.Environment = environment;
        o.Release = release;
        // A value outside (0, 1], for example 0 or 1.5, falls back to sending every event.
        o.SampleRate = opts.SampleRate is > 0 and <= 1 ? (float)opts.SampleRate : 1f;
        // Clamps into range, so 2.5 becomes 1 and -1 becomes 0.
        o.TracesSampleRate = Math.Clamp(opts.TracesSampleRate, 0, 1);
        o.SendDefaultPii = false;
        o.MaxRequestBodySize = RequestSize.None;
        o.AttachStacktrace = opts.AttachStacktrace;
        o.Debug = opts.Debug;
        o.MinimumEventLevel = LogLevel.Error;
        o.MinimumBreadcrumbLevel = LogLevel.Information;
        o.CaptureFailedRequests = false;
        o.IncludeActivityData = false;
        o.TracePropagationTargets.Clear();
        // Entity Framework Core log entries below Critical are filtered out, so they produce no
        // events or breadcrumbs.
        o.AddLogEntryFilter((category, level, _, ex) => level < LogLevel.Critical
            && category.StartsWith("Microsoft.EntityFrameworkCore", StringComparison.Ordinal));

        o.SetBeforeSend(BeforeSend);
        o.SetBeforeBreadcrumb(BeforeBreadcrumb);
    }

    public static SentryEvent? BeforeSend(SentryEvent evt)
    {
        // Exceptions that map to a status below 500 are client-side outcomes and are not reported.
        if (evt.Exception is { } ex && IsExpected(ex))
        {
            return null;
        }

        Scrub(evt);
        return evt;
    }

    public static bool IsExpected(Exception ex) =>
        ApiExceptionHandler.StatusOf(ex) < 500;

    /// <summary>
    /// A cancellation or IO error is only treated as a disconnect if the request's abort token has
    /// actually fired.
    /// </summary>
    public static bool IsClientDisconnect(Exception ex, HttpContext ctx) =>
        ex is OperationCanceledException or IOException
        && ctx.RequestAborted.IsCancellationRequested;

    public static void Scrub(SentryEvent evt)
    {
        var rq = evt.Request;
        rq.Cookies = null;
        rq.QueryString = null;
        rq.Data = null;
        if (rq.Url is { } url) rq.Url = StripQuery(url);

        // The keys are copied with ToList first, because removing entries while enumerating the
        // live collection would fail.
        foreach (var key in rq.Headers.Keys.Where(k =>
                     !KeptHeaders.Contains(k, StringComparer.OrdinalIgnoreCase)).ToList())
            rq.Headers.Remove(key);
        foreach (var key in rq.Headers.Keys.Where(k =>
                     string.Equals(k, "Referer", StringComparison.OrdinalIgnoreCase)).ToList())
            rq.Headers[key] = StripQuery(rq.Headers[key]!);
        // Removes the client IP from the request environment data.
        rq.Env.Remove("REMOTE_ADDR");

        // Keeps only the user id, which drops IP, e-mail and name.
        evt.User = new SentryUser { Id = evt.User.Id };

        if (evt.Message is { } m)
        {
            evt.Message = new SentryMessage
            {
                Message = ScrubText(m.Message), Formatted = ScrubText(m.Formatted),
                Params = m.Params?.Select(p => p is string s ? ScrubText(s) : p).ToList()
            };
        }

        if (evt.SentryExceptions is { } exs)
        {
            var list = exs.ToList();
            foreach (var e in list) e.Value = ScrubText(e.Value);
            evt.SentryExceptions = list;
        }

        // The fingerprint is rebuilt only when one of its parts contains data that needs
        // scrubbing.
        if (evt.Fingerprint.Any(NeedsScrub))
            evt.Fingerprint = evt.Fingerprint.Select(ScrubText).ToList()!;

        // Keys are collected before SetExtra changes the dictionary; only string values are
        // checked.
        foreach (var key in evt.Extra.Where(kv => kv.Value is string s && NeedsScrub(s)).Select(kv => kv.Key).ToList())
            evt.SetExtra(key, ScrubText((string)evt.Extra[key]!));

        foreach (var (key, value) in evt.Tags.Where(kv => NeedsScrub(kv.Value)).ToList())
            evt.SetTag(key, ScrubText(value)!);
    }

    public static Breadcrumb? BeforeBreadcrumb(Breadcrumb b)
    {
        if (b.Category is { } category
            && DroppedBreadcrumbCategories.Contains(category, StringComparer.Ordinal))
            return null;

        // Clean breadcrumbs are returned as they are; a breadcrumb that needs any scrubbing is
        // rebuilt as a whole.
        var sensitive = NeedsScrub(b.Message)
                        || (b.Data is { } d && d.Any(kv => IsSecretKey(kv.Key) || NeedsScrub(kv.Value)));
        if (!sensitive) return b;

        // Entries whose key names a query, cookie or authorization are dropped completely rather
        // than masked.
        var data = b.Data?.Where(kv => !IsSecretKey(kv.Key)).ToDictionary(kv => kv.Key, kv => ScrubText(kv.Value) ?? "");
        return new Breadcrumb(ScrubText(b.Message) ?? "", b.Type ?? "default", data, b.Category, b.Level);
    }

    /// <summary>
    /// Builds an error-level event from a browser report. The message "[E-1A2B3C] Failed" gives
    /// code "E-1A2B3C", detail "Failed", message "[E-1A2B3C] Failed" and an errorId tag.
    /// </summary>
    public static SentryEvent ClientErrorEvent(ClientErrorInput input, string? userId, string? userAgent,
        string requestId)
    {
        var trimmedMessage = (input.Message ?? "").Trim();
        var idMatch = ErrorIdPrefix().Match(trimmedMessage);
        var code = idMatch.Success ? idMatch.Groups[1].Value : null;
        var detail = ScrubText(idMatch.Success
            ? trimmedMessage[idMatch.Length..] : trimmedMessage)!.Trim();
        // A message that is empty after the code is removed gets a fixed fallback text.
        if (detail.Length == 0) detail = "Neznáma chyba";
        var stack = ScrubText(input.Stack) ?? "";
        // Looks for a "kind:" line anywhere in the scrubbed stack and defaults to "error" when
        // there is none.
        var kindMatch = KindHeader().Match(stack);
        var kind = kindMatch.Success ? kindMatch.Groups[1].Value : "error";
        var firstFrame = FirstFrame(stack);

        var evt = new SentryEvent
        {
            Level = SentryLevel.Error,
            Logger = ClientErrorLogger,
            Message = new SentryMessage { Message = code != null ? $"[{code}] {detail}" : detail },
            SentryExceptions =
            [
                new SentryException
                {
                    // The first stack frame stands in for the exception type and, together with
                    // the detail, decides the grouping through the fingerprint.
                    Type = firstFrame ?? "ClientError",
                    Value = detail,
                    Mechanism = new Mechanism
                    {
                        Type = ClientErrorLogger, Handled = true,
                        Description = "Hlásenie chyby z prehliadača (K11, POST /api/client-errors)."
                    }
                }
            ],
            Fingerprint = firstFrame is not null ? [detail, firstFrame] : [detail]
        };
        evt.SetTag("kind", Cut(kind, MaxTag));
        var route = ScrubText(input.Route)?.Trim();
        // A missing or blank route is tagged as "/".
        evt.SetTag("route", Cut(route is { Length: > 0 } ? route : "/", MaxTag));
        evt.SetTag("version", Cut((input.Version ?? "dev").Trim(), MaxTag));
        if (code != null) evt.SetTag("errorId", code);
        // The company tag is set only for a non-empty id, and SentryRequestContextProcessor then
        // leaves it in place.
        if (input.CompanyId is { } companyId && companyId != Guid.Empty)
            evt.SetTag("company", companyId.ToString());
        evt.SetExtra("stack", stack);
        evt.SetExtra("userAgent", userAgent);
        evt.SetExtra("at", input.At?.ToString("O"));
        evt.SetExtra("requestId", requestId);
        if (!string.IsNullOrEmpty(userId)) evt.User = new SentryUser { Id = userId };
        return evt;
    }

    /// <summary>
    /// Reads the NameIdentifier claim and falls back to "sub"; returns null for anonymous users.
    /// </summary>
    public static string? UserId(ClaimsPrincipal user) =>
        user.Identity?.IsAuthenticated == true
            ? user.FindFirstValue(ClaimTypes.NameIdentifier) ?? user.FindFirstValue("sub")
            : null;

    public static string? FirstFrame(string? stack)
    {
        if (string.IsNullOrEmpty(stack)) return null;
        foreach (var raw in stack.Split('\n'))
        {
            var line = raw.Trim();
            if (FrameLine().IsMatch(line)) return Cut(line, MaxTag);
        }

        return null;
    }

    public static bool HasEmail(string? text) => text is not null && Email().IsMatch(text);

    public static bool HasUrlQuery(string? text) => text is not null && UrlQuery().IsMatch(text);

    public static bool HasIban(string? text) => text is not null && Iban().IsMatch(text);

    public static bool NeedsScrub(string? text) =>
        HasEmail(text) || HasUrlQuery(text) || HasIban(text);

    /// <summary>
    /// Applies e-mail replacement first, then query removal that keeps only the URL or path, then
    /// IBAN masking through LogMask.Iban.
    /// </summary>
    public static string? ScrubText(string? text) =>
        text is null ? null : Iban().Replace(UrlQuery().Replace(Email().Replace(text, EmailPlaceholder), "$1"),
            m => LogMask.Iban(m.Value));

    private static bool IsSecretKey(string key) =>
        key.Contains("query", StringComparison.OrdinalIgnoreCase)
        || key.Contains("cookie", StringComparison.OrdinalIgnoreCase)
        || key.Contains("authorization", StringComparison.OrdinalIgnoreCase);

    private static string StripQuery(string value)
    {
        var q = value.IndexOf('?');
        return q >= 0 ? value[..q] : value;
    }

    /// <summary>
    /// Cuts by UTF-16 length, so a surrogate pair at the boundary can be split.
    /// </summary>
    private static string Cut(string s, int max) => s.Length <= max ? s : s[..max];

    /// <summary>
    /// Matches a leading "[E-" plus six hex digits and "]", together with any whitespace that
    /// follows.
    /// </summary>
    [GeneratedRegex(@"^\[(E-[0-9A-Fa-f]{6})\]\s*", RegexOptions.CultureInvariant)]
    private static partial Regex ErrorIdPrefix();

    [GeneratedRegex(@"^kind:\s*([A-Za-z]+)", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex KindHeader();

    [GeneratedRegex(@"^at\s|@\S*:\d+", RegexOptions.CultureInvariant)]
    private static partial Regex FrameLine();

    [GeneratedRegex(@"[A-Za-z0-9._%+\-]+@[A-Za-z0-9\-]+(?:\.[A-Za-z0-9\-]+)*\.[A-Za-z]{2,}", RegexOptions.CultureInvariant)]
    private static partial Regex Email();

    /// <summary>
    /// Upper-case only: a country code, two check digits, then 3 to 7 groups of four with optional
    /// single spaces, and an optional short tail.
    /// </summary>
    [GeneratedRegex(@"\b[A-Z]{2}\d{2}(?: ?[A-Z0-9]{4}){3,7}(?: ?[A-Z0-9]{1,3})?\b", RegexOptions.CultureInvariant)]
    private static partial Regex Iban();

    /// <summary>
    /// Group 1 is an absolute http(s) URL, or a path starting with "/" that isn't preceded by a
    /// word character, dot, colon or slash. "/api/x?id=5" becomes "/api/x".
    /// </summary>
    [GeneratedRegex(@"(https?://[^\s?#""'<>]+|(?<![\w.:/])/[^\s?#""'<>]*)\?[^\s""'<>)]*", RegexOptions.CultureInvariant)]
    private static partial Regex UrlQuery();
}
