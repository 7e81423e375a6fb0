using System.Collections.Concurrent;
using System.Diagnostics;
using Briremex.Api.Infrastructure.Hosting;
using Briremex.Api.Infrastructure.Monitoring;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// One log record per API request: method, route, status, elapsed time, an optional outcome code, and the signed-in
/// user and company (when there are some). Requests outside /api get a line only when they fail (5xx). A healthy
/// /api/health is never logged; a failed one is. 429 answers are logged at most once a minute per client address.
/// Failures, 403, 429 and slow requests go out as warnings, everything else as information.
/// </summary>
public static class RequestLogging
{
    public const string Category = "Briremex.Api.Requests";
    const string RouteItem = "briremex.route";
    const string CodeItem = "briremex.error-code";

    /// <summary>
    /// A short machine-readable outcome, appended to this request's line (e.g. "sign_in_locked"). Purely additive: it
    /// never changes the status code or the response body. When nothing was set here, a request the client abandoned
    /// is reported as "client_disconnected".
    /// </summary>
    public static void SetCode(HttpContext ctx, string code)
    {
        // A null or empty code is ignored and keeps any earlier one. A later non-empty code
        // replaces it.
        if (!string.IsNullOrEmpty(code))
        {
            ctx.Items[CodeItem] = code;
        }
    }

    /// <summary>
    /// Register this early so the elapsed time covers everything that runs after it. The logger is
    /// created once here and shared by every request.
    /// </summary>
    public static WebApplication UseRequestLogging(this WebApplication app, HostingOptions hosting)
    {
        var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger(Category);
        var slowMs = hosting.SlowRequestMs;
        app.Use(async (ctx, next) =>
        {
            var start = Stopwatch.GetTimestamp();
            var failed = false;
            try
            {
                await next(ctx);
            }
            catch
            {
                // An exception escaping the pipeline leaves the response status unset, so it is
                // reported as 500. It is rethrown unchanged so the handlers further out still see
                // it.
                failed = true;
                throw;
            }
            finally
            {
                // This runs on both success and exception, so every request reaches the filters in
                // Write.
                Write(log, ctx, Stopwatch.GetElapsedTime(start).TotalMilliseconds, failed, slowMs);
            }
        });
        return app;
    }

    /// <summary>
    /// Copies the matched route pattern into the HttpContext items, so the request log can see it.
    /// </summary>
    public static WebApplication UseRouteCapture(this WebApplication app)
    {
        // GetEndpoint is only filled in once routing has run, so this has to be placed after
        // UseRouting. The value is read back by Write after the rest of the pipeline returns.
        app.Use((ctx, next) =>
        {
            // Only route endpoints carry a pattern. Any other endpoint leaves the item unset, and
            // the request then falls back to the path checks in Write.
            if (ctx.GetEndpoint() is RouteEndpoint endpoint)
            {
                ctx.Items[RouteItem] = endpoint.RoutePattern.RawText;
            }

            return next(ctx);
        });
        return app;
    }

    static void Write(ILogger log, HttpContext ctx, double elapsedMs, bool failed, int slowMs)
    {
        // The failed flag wins over StatusCode, which may still read 200 when an exception
        // escaped.
        var status = failed ? 500 : ctx.Response.StatusCode;
        var path = ctx.Request.Path.Value ?? "";
        // Logged by the matched route pattern, not by the URL; API requests no endpoint answered log as "(no route)".
        var route = ctx.Items[RouteItem] as string;
        // This reads true only when route is non-null, which is what lets the health check below
        // call route.Equals without a null check.
        var isApi = route?.StartsWith("/api", StringComparison.OrdinalIgnoreCase) is true;
        // The path test also catches "/api/" under a path prefix, such as "/app/api/x". A bare
        // "/api" with no trailing slash is not an API request.
        var apiRequest = path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) || path.Contains("/api/", StringComparison.OrdinalIgnoreCase);
        if (!isApi && !apiRequest && status < 500)
        {
            return; // non-API noise; failures are still logged, whatever the path
        }
        // A healthy health check is not worth a line; a failed one is still logged.
        if (isApi && route.Equals("/api/health", StringComparison.OrdinalIgnoreCase) && status == 200)
        {
            return;
        }
        // For example, a match on "/api/orders/{id}" logs that pattern, an unmatched "/api/nope"
        // logs "(no route)", and a 5xx outside the API logs its raw path.
        var location = isApi ? route : apiRequest ? "(no route)" : path;
        // The "request-429:" prefix keeps this key apart from the "429:{kind}" keys used by
        // RateLimited, because both share one throttle.
        if (status == 429 && !SecurityEvents.Throttle.Allow("request-429:" + SecurityEvents.ClientIp(ctx)))
        {
            return; // a hammering client would fill the log - one record a minute per client is enough of a trail
        }
        // Set through SetCode further down the pipeline; otherwise a request the client abandoned is marked as such.
        var code = ctx.Items[CodeItem] as string
                    ?? (ctx.RequestAborted.IsCancellationRequested ? "client_disconnected" : null);
        var message = "HTTP {Method} {Route} {StatusCode} {Code} in {ElapsedMs} ms{Slow}, user {UserId}, company {CompanyId}, request {RequestId}";
        // With slowMs at 0 or below, every request counts as slow and is logged as a warning.
        var level = status >= 500 || status is 403 or 429 || elapsedMs >= slowMs ? LogLevel.Warning : LogLevel.Information;
        if (!log.IsEnabled(level))
        {
            return; // disabled by configuration - the request log stays off without paying for the argument work below
        }

        var userId = SentryMonitoring.UserId(ctx.User);
        // The company is only reported for a signed-in user with a header that parses as a Guid.
        // ToString normalises it, so "{ABC…}" and "abc…" log alike.
        string? companyId = userId != null && Guid.TryParse(ctx.Request.Headers["X-Company-Id"].FirstOrDefault(), out var c)
            ? c.ToString()
            : null;
        if (userId != null)
        {
            // An impersonated id is the target's; the admin behind it is named so admin-side activity can be told apart at a glance.
            var impersonator = ctx.User.FindFirst(TokenService.ImpersonatorIdClaim)?.Value;
            // A missing claim and an empty claim are both treated as no impersonation.
            if (impersonator is { Length: > 0 })
            {
                userId = $"{userId} (impersonated by admin {impersonator})";
            }
        }
        // The argument order must follow the template's nine placeholders. The elapsed time is
        // rounded to one decimal, so 12.345 ms logs as 12.3.
        log.Log(level, message, ctx.Request.Method, location, status, code ?? "-", Math.Round(elapsedMs, 1), elapsedMs >= slowMs ? " (slow)" : "", userId ?? "-", companyId ?? "-", ctx.TraceIdentifier);
    }
}

/// <summary>
/// Security events worth hearing about on their own, so the signals are easy to find without reading every request in the log.
/// Failures and limits come out as warnings; the refusals and rate-limit hits that repeat by design are throttled per client
/// address. Successful sign-ins, sign-outs, issued links, registrations and hash upgrades are informational.
/// </summary>
public static class SecurityEvents
{
    public const string Category = "Briremex.Api.Security";

    /// <summary>Refusals from one address repeat - at most one warning a minute per key. This is input nobody has authenticated.</summary>
    public static readonly LogThrottle Throttle = new(TimeSpan.FromMinutes(1));

    /// <summary>
    /// The logger is resolved per call from the request's services, so these methods need a live
    /// HttpContext.
    /// </summary>
    static ILogger Log(HttpContext ctx) => ctx.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger(Category);

    /// <summary>
    /// Connections without a remote address all share "unknown", and so share one throttle
    /// allowance.
    /// </summary>
    public static string ClientIp(HttpContext ctx) => ctx.Connection.RemoteIpAddress?.ToString() ?? "unknown";

    /// <summary>A sign-in attempt was refused - unknown address, wrong code, request rejected on validation (the 401/403 case). <paramref name="reason"/> is a stable short tag.</summary>
    public static void SignInFailed(HttpContext ctx, string method, string reason, Guid? userId) =>
        Log(ctx).LogWarning("Sign-in failed: {SignInMethod} {Reason}, user {UserId}, ip {ClientIp}, request {RequestId}",
            method, reason, userId?.ToString() ?? "unknown", ClientIp(ctx), ctx.TraceIdentifier);

    /// <summary>
    /// A failed sign-in brought the per-address count to its limit; further attempts for that address are refused
    /// without checking the password. <paramref name="failures"/> includes the one that just reached the limit.
    /// </summary>
    public static void SignInLimitReached(HttpContext ctx, string method, string addressTag, Guid? userId, int failures, TimeSpan window) =>
        Log(ctx).LogWarning(
            "Sign-in limit reached: {Failures} failed {SignInMethod} sign-ins for address {AddressTag} within {WindowMinutes} min, user {UserId}, ip {ClientIp}, request {RequestId} – further attempts are refused without checking the password",
            failures, method, addressTag, (int)window.TotalMinutes, userId?.ToString() ?? "unknown", ClientIp(ctx), ctx.TraceIdentifier);

    /// <summary>
    /// A sign-in refused without checking anything because the address is locked - the quiet brake, at most one line a
    /// minute per address so a hammering client cannot fill the log.
    /// </summary>
    public static void SignInThrottled(HttpContext ctx, string method, string addressTag, TimeSpan retryAfter)
    {
        var ip = ClientIp(ctx);
        // The key combines method, address tag and client address. The same declared address hit
        // from two clients logs once a minute for each.
        if (!Throttle.Allow($"signin-limit:{method}:{addressTag}:{ip}"))
        {
            return;
        }
        Log(ctx).LogWarning("Sign-in refused by the per-address limit: {SignInMethod}, address {AddressTag}, retry in {RetryAfterSeconds} s, ip {ClientIp}, request {RequestId} (further refusals are not logged for a minute)",
            method, addressTag, (int)Math.Ceiling(retryAfter.TotalSeconds), ip, ctx.TraceIdentifier);
    }

    /// <summary>
    /// Failed sign-ins from one client address reached the per-minute limit; further password attempts from that
    /// address are refused without checking the password.
    /// </summary>
    public static void SignInIpLimitReached(HttpContext ctx, string method, int failures) =>
        Log(ctx).LogWarning("Sign-in limit per client address reached: {Failures} failed {SignInMethod} sign-ins from ip {ClientIp} within a minute, request {RequestId} – further password attempts from this address are refused without checking the password",
            failures, method, ClientIp(ctx), ctx.TraceIdentifier);

    /// <summary>
    /// A sign-in refused by the per-client-address brake - rationed like the per-address one, at most one line a
    /// minute per client address.
    /// </summary>
    public static void SignInThrottledByIp(HttpContext ctx, string method, TimeSpan retryAfter)
    {
        var ip = ClientIp(ctx);
        if (!Throttle.Allow($"signin-ip-limit:{method}:{ip}"))
        {
            return;
        }
        Log(ctx).LogWarning("Sign-in refused by the per-client-address limit: {SignInMethod}, retry in {RetryAfterSeconds} s, ip {ClientIp}, request {RequestId} (further refusals are not logged for a minute)",
            method, (int)Math.Ceiling(retryAfter.TotalSeconds), ip, ctx.TraceIdentifier);
    }

    public static void SignedIn(HttpContext ctx, string method, Guid userId) =>
        Log(ctx).LogInformation("Signed in: {SignInMethod}, user {UserId}, ip {ClientIp}, request {RequestId}",
            method, userId, ClientIp(ctx), ctx.TraceIdentifier);

    public static void SignedOut(HttpContext ctx) =>
        Log(ctx).LogInformation("Signed out: user {UserId}, ip {ClientIp}, request {RequestId}",
            ctx.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value
                ?? ctx.User.FindFirst("sub")?.Value
                ?? "unknown", ClientIp(ctx), ctx.TraceIdentifier);

    public static void LinkIssued(HttpContext ctx, string purpose, Guid userId, bool sent) =>
        Log(ctx).LogInformation("Sign-in link issued: {Purpose}, user {UserId}, sent by e-mail {Sent}, ip {ClientIp}, request {RequestId}",
            purpose, userId, sent, ClientIp(ctx), ctx.TraceIdentifier);

    /// <summary>A new account was registered, with its organization when one was created.</summary>
    public static void AccountRegistered(HttpContext ctx, Guid userId, Guid? organizationId) =>
        Log(ctx).LogInformation("Account registered: user {UserId}, organization {OrganizationId}, ip {ClientIp}, request {RequestId}",
            userId, organizationId, ClientIp(ctx), ctx.TraceIdentifier);

    /// <summary>
    /// A request hit one of our rate limits. <paramref name="kind"/> is what ran out, e.g. "password_busy" (the
    /// password-work pool) or a limiter policy name.
    /// </summary>
    public static void RateLimited(HttpContext ctx, string kind)
    {
        var ip = ClientIp(ctx);
        if (!Throttle.Allow($"429:{kind}:{ip}"))
        {
            return; // it repeats by design - one client backing off still produces a 429 per request for a minute
        }
        Log(ctx).LogWarning("Rate limit hit: {Kind} on {Method} {Path}, ip {ClientIp}, request {RequestId} (further hits from this address are not logged for a minute)",
            kind, ctx.Request.Method, ctx.Request.Path.Value, ip, ctx.TraceIdentifier);
    }

    /// <summary>
    /// An integration key was refused on its way in. Throttled per reason, prefix and client address.
    /// <paramref name="reason"/> is a stable short tag; <paramref name="prefix"/> is null when the key carried none.
    /// </summary>
    public static void ApiKeyRejected(HttpContext ctx, string reason, string? prefix)
    {
        var ip = ClientIp(ctx);
        // A null prefix becomes an empty segment in the key, "apikey:{reason}::{ip}", which is
        // distinct from any non-empty prefix.
        if (!Throttle.Allow($"apikey:{reason}:{prefix}:{ip}"))
        {
            return;
        }
        Log(ctx).LogWarning("API key rejected: {Reason}, key {KeyPrefix}, ip {ClientIp}, request {RequestId}",
            reason, prefix ?? "-", ip, ctx.TraceIdentifier);
    }

    /// <summary>
    /// A platform-admin action performed on another account. Impersonation is a warning, the rest informational;
    /// these always go - not through the throttle.
    /// </summary>
    public static void AdminAction(HttpContext ctx, string action, Guid targetUserId, string? detail = null) =>
        Log(ctx).Log(action == "impersonate" ? LogLevel.Warning : LogLevel.Information,
            "Platform admin action: {Action} on user {TargetUserId}{Detail}, admin {AdminId}, ip {ClientIp}, request {RequestId}",
            action, targetUserId, detail is null ? "" : $" ({detail})", SentryMonitoring.UserId(ctx.User) ?? "-", ClientIp(ctx), ctx.TraceIdentifier);

    /// <summary>
    /// A password change was refused for a wrong current password. One line per attempt, no throttle.
    /// </summary>
    public static void PasswordChangeRejected(HttpContext ctx, Guid userId) =>
        Log(ctx).LogWarning("Password change rejected: wrong current password, user {UserId}, ip {ClientIp}, request {RequestId}",
            userId, ClientIp(ctx), ctx.TraceIdentifier);

    /// <summary>
    /// A stored hash was brought up to the current scheme and cost. Informational.
    /// </summary>
    public static void PasswordHashUpgraded(HttpContext ctx, Guid userId, bool stored) =>
        Log(ctx).LogInformation(
            "Password hash upgraded to {Scheme} with {Iterations} iterations: user {UserId}, stored {Stored}, request {RequestId}",
            PasswordHasher.Scheme, PasswordHasher.Iterations, userId, stored, ctx.TraceIdentifier);
}

/// <summary>
/// Rations one log line per key per window, so a record repeats once a window while a condition lasts instead of on
/// every request. A key seen again after <paramref name="window"/> logs again, and the dictionary resets itself once it
/// passes <see cref="MaxKeys"/> so scripted random keys cannot grow it between restarts.
/// </summary>
public sealed class LogThrottle
{
    const int MaxKeys = 10_000;
    readonly TimeSpan window;
    readonly ConcurrentDictionary<string, long> _last = new();
    readonly TimeProvider _clock;

    /// <summary>Clock defaults to <see cref="TimeProvider.System"/>; a test passes a fake one to advance instead of sleeping.</summary>
    public LogThrottle(TimeSpan window, TimeProvider? clock = null)
    {
        this.window = window;
        _clock = clock ?? TimeProvider.System;
    }

    /// <returns>True once per key per window - the one caller that should log this line.</returns>
    public bool Allow(string key)
    {
        // The time is taken once, so the add and update paths compare against the same instant.
        var now = _clock.GetTimestamp();

        // Clearing only drops records; a key seen again afterwards simply logs once more.
        if (_last.Count > MaxKeys)
        {
            // After a clear, every key gets one more line. The only cost is an extra log record.
            _last.Clear();
        }

        // AddOrUpdate returns the stored timestamp, not whether this call was the one allowed, so
        // the decision comes back through this flag.
        var allowed = false;
        _last.AddOrUpdate(key,
            _ =>
            {
                allowed = true;
                return now;
            },
            (_, last) =>
            {
                // Inside the window the old stamp is kept, so the window counts from the last
                // logged line. A condition that never stops still logs once per window instead of
                // being silenced for good.
                if (_clock.GetElapsedTime(last, now) < window)
                {
                    return last;
                }

                allowed = true;
                return now;
            });
        return allowed;
    }
}
