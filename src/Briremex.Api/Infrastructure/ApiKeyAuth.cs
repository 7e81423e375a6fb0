/*
 * Authenticates requests that carry an API key. Select sends such requests to this handler and all
 * others to JWT bearer. HandleAuthenticateAsync checks the key's shape, looks its hash up, rejects
 * unknown, revoked or expired keys with a security event, and issues a ticket for a principal
 * built from the key row. The challenge and forbid paths write their own JSON bodies with a 401 or
 * 403 and a code.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Infrastructure;

/// <summary>Authenticates a request presenting an API key, by the stored hash of the key.</summary>
public sealed class ApiKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string Scheme = "ApiKey";
    public const string PolicyScheme = "BearerOrApiKey";
    public const string InvalidCode = "api_key_invalid";

    readonly TimeProvider clock;

    public ApiKeyAuthenticationHandler(
        IOptionsMonitor<AuthenticationSchemeOptions> options,
        ILoggerFactory logger,
        UrlEncoder encoder,
        TimeProvider clock)
        : base(options, logger, encoder) => this.clock = clock;

    /// <summary>Picks the handler per request: tokens that look like API keys take the API-key
    /// handler, everything else (including no header at all) is the normal JWT path.</summary>
    public static string Select(HttpContext ctx) =>
        ApiKeySecrets.Presented(ctx.Request) is not null ? Scheme : JwtBearerDefaults.AuthenticationScheme;

    protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var presented = ApiKeySecrets.Presented(Request);
        // With no key presented the result is NoResult, so the outcome is left to other handling.
        // A malformed key fails before any database work.
        if (presented is null)
            return AuthenticateResult.NoResult();
        if (!ApiKeySecrets.IsWellFormed(presented))
        {
            SecurityEvents.ApiKeyRejected(Context, "malformed", null);
            return AuthenticateResult.Fail("API key is malformed");
        }

        var hash = ApiKeySecrets.Hash(presented);
        var db = Context.RequestServices.GetRequiredService<AppDbContext>();
        // IgnoreQueryFilters lets the lookup see every stored key regardless of any global filter
        // on ApiKey. AsNoTracking is used because the row is only read here.
        var key = await db.Set<ApiKey>().IgnoreQueryFilters().AsNoTracking()
            .FirstOrDefaultAsync(k => k.KeyHash == hash, Context.RequestAborted);

        // One timestamp serves both the usability check and the LastUsedAt write. For example,
        // with LastUsedAt at 10:00:30 and now at 10:01:10 the gap is 40 s, so nothing is written;
        // at 10:01:30 the row is updated.
        var now = clock.GetUtcNow().UtcDateTime;
        if (key is null
            || !CryptographicOperations.FixedTimeEquals(
                Encoding.UTF8.GetBytes(key.KeyHash), Encoding.UTF8.GetBytes(hash))
            || !key.IsUsable(now))
        {
            // A key that was found but failed is reported as revoked when RevokedAt is set, and as
            // expired otherwise. Only the display prefix of the presented key goes into the event,
            // not the full value.
            SecurityEvents.ApiKeyRejected(Context,
                key is null ? "unknown" : key.RevokedAt is not null ? "revoked" : "expired",
                ApiKeySecrets.DisplayPrefix(presented));
            return AuthenticateResult.Fail("API key is unknown, revoked or expired");
        }

        // Provenance, throttled: one write per key per minute, not per request.
        if (key.LastUsedAt is null || now - key.LastUsedAt.Value >= TimeSpan.FromMinutes(1))
            await db.Set<ApiKey>().IgnoreQueryFilters().Where(k => k.Id == key.Id)
                .ExecuteUpdateAsync(s => s.SetProperty(k => k.LastUsedAt, now), Context.RequestAborted);

        // The ticket carries the principal from ApiKeyPrincipal.Create, which CompanyContext and
        // ChangeAuthor later read to get the company and the author.
        return AuthenticateResult.Success(new AuthenticationTicket(ApiKeyPrincipal.Create(key), Scheme));
    }

    protected override Task HandleChallengeAsync(AuthenticationProperties properties)
    {
        Response.StatusCode = StatusCodes.Status401Unauthorized;
        return Response.WriteAsJsonAsync(new
        {
            title = "Prístup zamietnutý",
            status = StatusCodes.Status401Unauthorized,
            detail = "API kľúč je neplatný, zneplatnený alebo expirovaný.",
            code = ApiKeyAuthenticationHandler.InvalidCode,
            requestId = Context.TraceIdentifier,
        });
    }

    protected override Task HandleForbiddenAsync(AuthenticationProperties properties)
    {
        Response.StatusCode = StatusCodes.Status403Forbidden;
        return Response.WriteAsJsonAsync(new
        {
            title = "Prístup zamietnutý",
            status = StatusCodes.Status403Forbidden,
            detail = "Táto operácia nie je API kľúčom dostupná.",
            code = "api_key_scope",
            requestId = Context.TraceIdentifier,
        });
    }
}
