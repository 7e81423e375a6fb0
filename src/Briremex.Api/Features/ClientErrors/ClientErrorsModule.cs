using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Sentry;
using Briremex.Api.Infrastructure;
using Briremex.Api.Infrastructure.Monitoring;

namespace Briremex.Api.Features.ClientErrors;

/// <summary>
/// Klientské <b>JS chyby</b> z webu. Endpoint je prístupný aj bez
/// prihlásenia – chyba môže nastať pred prihlásením – ale <b>s rate-limitom</b>
/// (<see cref="RateLimitPolicy"/>). Hlásenie sa spracuje iba so súhlasom
/// s diagnostikou (<see cref="ConsentHeader"/> = <c>1</c>); bez neho endpoint
/// vráti 202 bez ďalšej akcie. So súhlasom sa hlásenie overí (dĺžky polí sú
/// ohraničené), zapíše do logu (text prejde maskovaním) a pošle do <b>Sentry</b>,
/// ak je zapnuté a nie je prekročený limit preposielania.
/// </summary>
public sealed class ClientErrorsModule : IEndpointModule
{
    /// <summary>Názov rate-limit politiky endpointu.</summary>
    public const string RateLimitPolicy = "client-errors";

    /// <summary>Hlavička súhlasu s diagnostikou; hlásenie sa spracuje iba pri hodnote <c>1</c>.</summary>
    public const string ConsentHeader = "X-Briremex-Diagnostics-Consent";

    /// <summary>Maximálna dĺžka hlásenej správy.</summary>
    private const int MaxMessage = 2000;

    /// <summary>Maximálna dĺžka zásobníka volaní.</summary>
    private const int MaxStack = 20_000;

    /// <summary>
    /// Maximum route length.
    /// </summary>
    private const int MaxRoute = 500;

    /// <summary>
    /// Maximum version length.
    /// </summary>
    private const int MaxVersion = 100;

    /// <summary>
    /// Longer user agents are truncated, not rejected, because the value may come from the request
    /// header.
    /// </summary>
    private const int MaxUserAgent = 500;

    /// <inheritdoc />
    public string Prefix => "/client-errors";

    // Bez modulu oprávnení – hlásenie smie poslať aj neprihlásený; vstup chráni
    // rate-limit z registrácie routy a overenie tela v handleri.
    /// <inheritdoc />
    public string PermissionModule => "";

    /// <inheritdoc />
    public void Map(RouteGroupBuilder secured) =>
        secured.MapPost(Prefix, static (ClientErrorInput input, HttpContext ctx, ILogger<ClientErrorsModule> log) =>
        {
            // Bez súhlasu s diagnostikou sa hlásenie ticho prijme a zahodí.
            if (!ctx.Request.Headers.TryGetValue(ConsentHeader, out var consentHeader)
                || !string.Equals(consentHeader.ToString(), "1", StringComparison.Ordinal))
            {
                // Same 202 as the consented path, so the client cannot tell whether the report was
                // kept.
                return Results.Accepted((string?)null);
            }
            // Validation runs only after the consent check, so clients without consent never get a
            // 400.
            Validate(input);
            // Identita z tokenu; bez nej "?" pre prihláseného, inak "anonymous".
            var reporter = SentryMonitoring.UserId(ctx.User)
                ?? (ctx.User.Identity?.IsAuthenticated == true ? "?" : "anonymous");
            // UA z tela hlásenia, inak z hlavičky požiadavky.
            var userAgent = !string.IsNullOrWhiteSpace(input.UserAgent)
                ? input.UserAgent
                : ctx.Request.Headers.UserAgent.ToString();
            if (userAgent.Length > MaxUserAgent)
            {
                userAgent = userAgent[..MaxUserAgent];
            }
            // Route, message and stack are masked; version, company id and user agent are logged
            // as received. A missing At uses server UTC time.
            log.LogWarning(
                "ClientError {Route} {Version} {Message} user={User} company={CompanyId} at={At} ua={UserAgent} request={RequestId}\n{Stack}",
                SentryMonitoring.ScrubText(input.Route), input.Version, SentryMonitoring.ScrubText(input.Message),
                reporter, input.CompanyId, input.At ?? DateTimeOffset.UtcNow, userAgent,
                ctx.TraceIdentifier, SentryMonitoring.ScrubText(input.Stack) ?? "");

            // Preposlanie do Sentry; chyba pri odoslaní sa iba zaloguje a odpoveď ostáva 202.
            var hub = ctx.RequestServices.GetService<IHub>();
            // With no hub or with Sentry disabled, the log line above is the only record.
            if (hub is not null && hub.IsEnabled)
            {
                // Limit preposielania (ClientErrorForwardingLimiter) chráni kvótu Sentry;
                // hlásenia nad limitom ostávajú v logu.
                var forwardingLimiter = ctx.RequestServices.GetService<ClientErrorForwardingLimiter>();
                // Starts as true because TryAcquire is skipped when no limiter is registered;
                // otherwise TryAcquire sets it.
                var firstInWindow = true;
                // With no limiter registered, every report is forwarded.
                if (forwardingLimiter is null || forwardingLimiter.TryAcquire(out firstInWindow))
                {
                    try
                    {
                        // The raw user id (possibly null) goes to Sentry, not the "?" or
                        // "anonymous" fallback used in the log.
                        hub.CaptureEvent(SentryMonitoring.ClientErrorEvent(input,
                            SentryMonitoring.UserId(ctx.User), userAgent, ctx.TraceIdentifier));
                    }
                    catch (Exception ex)
                    {
                        // A forwarding failure is only logged; the client still gets 202.
                        log.LogWarning(ex, "ClientError forwarding to Sentry failed (request {RequestId})", ctx.TraceIdentifier);
                    }
                }
                else if (firstInWindow)
                {
                    // Prvé odmietnuté hlásenie v okne limitu sa raz zaloguje.
                    log.LogWarning(
                        "ClientError forwarding to Sentry paused: more than {PerMinute} reports per minute in this process (Sentry:ClientErrorsPerMinute) – reports stay in the log until the next minute",
                        forwardingLimiter.PerMinute);
                }
            }

            return Results.Accepted((string?)null);
        })
        .AllowAnonymous()
        .RequireRateLimiting(RateLimitPolicy)
        .WithName("post_client_errors")
        .WithSummary("Hlásenie chyby klienta (K11)");

    /// <summary>
    /// Overenie hlásenia: povinná správa/routa/verzia, ohraničené dĺžky polí
    /// (<see cref="MaxMessage"/>, <see cref="MaxStack"/>, …) a jedna 400 s mapou polí.
    /// </summary>
    public static void Validate(ClientErrorInput input)
    {
        // All field errors are returned together; the stack is optional and only length-checked.
        var errors = new Dictionary<string, string[]>();

        if (string.IsNullOrWhiteSpace(input.Message))
        {
            errors["message"] = ["Správa chyby je povinná."];
        }
        else if (input.Message.Length > MaxMessage)
        {
            errors["message"] = [$"Správa chyby môže mať najviac {MaxMessage} znakov."];
        }
        if (input.Stack is { Length: > MaxStack })
        {
            errors["stack"] = [$"Zásobník volaní môže mať najviac {MaxStack} znakov."];
        }

        if (string.IsNullOrWhiteSpace(input.Route))
        {
            errors["route"] = ["Routa je povinná."];
        }
        else if (input.Route.Length > MaxRoute)
        {
            errors["route"] = [$"Routa môže mať najviac {MaxRoute} znakov."];
        }

        if (string.IsNullOrWhiteSpace(input.Version))
        {
            errors["version"] = ["Verzia aplikácie je povinná."];
        }
        else if (input.Version.Length > MaxVersion)
        {
            errors["version"] = [$"Verzia môže mať najviac {MaxVersion} znakov."];
        }

        if (errors.Count > 0)
        {
            throw ApiException.Validation(errors);
        }
    }
}
