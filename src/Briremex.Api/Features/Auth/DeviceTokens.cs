using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Microsoft.Extensions.Configuration;

namespace Briremex.Api.Features.Auth;

public static class DeviceTokens
{
    /// <summary>Prefix tokenu – aby sa relácie dali spoznať na pohľad (napr. v logoch).</summary>
    public const string Prefix = "udt_";
    /// <summary>Dĺžka tajnej časti tokenu v znakoch (~238 bitov entropie).</summary>
    public const int SecretChars = 40;
    /// <summary>Dĺžka verejnej časti tokenu (Prefix + prvé znaky tajomstva).</summary>
    public const int DisplayPrefixLength = 12;
    /// <summary>Default platnosť obnovovacieho tokenu v dňoch (<c>Auth:DeviceTokenDays</c>).</summary>
    public const int DefaultTokenDays = 90;
    /// <summary>Default počet súčasne prihlásených zariadení na účte (<c>Auth:MaxDeviceSessions</c>).</summary>
    public const int DefaultMaxSessions = 5;
    public const int MaxNameLength = 80;
    public const int MaxShellVersionLength = 32;

    /// <summary>Claim v JWT relácie so zariadením – <c>device</c> = Id <see cref="DeviceSession"/>.</summary>
    public const string Claim = "device";

    public const string ExpiredDetail = "Platnosť prihlásenia zariadenia vypršala – prihláste sa znova.";

    /// <summary>
    /// 62 characters, so 40 of them carry about 40 × 5.95 ≈ 238 bits. IsWellFormed checks against
    /// this same alphabet, so changing it changes which tokens pass.
    /// </summary>
    private const string Alphabet =
        "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>Nový token zariadenia: predpona + <see cref="SecretChars"/> náhodných znakov.</summary>
    public static string Generate() =>
        Prefix + RandomNumberGenerator.GetString(Alphabet, SecretChars);

    /// <summary>Hash tajomstva – rovnako ako pri API kľúči.</summary>
    public static string Hash(string secret) => ApiKeySecrets.Hash(secret);

    /// <summary>Verejná časť tokenu (prvých <see cref="DisplayPrefixLength"/> znakov).</summary>
    public static string DisplayPrefix(string secret) => secret[..DisplayPrefixLength];

    /// <summary>
    /// Checks only the shape: exactly 44 characters (4 + 40), the prefix, and only alphabet
    /// characters after it. It never looks up a session.
    /// </summary>
    public static bool IsWellFormed(string? s) =>
        s is not null
        && s.Length == Prefix.Length + SecretChars
        && s.StartsWith(Prefix, StringComparison.Ordinal)
        && s.AsSpan(Prefix.Length).IndexOfAnyExcept(Alphabet.AsSpan()) < 0;

    /// <summary>Porovnanie hashov v konštantnom čase.</summary>
    public static bool HashEquals(string a, string b) =>
        a is not null && b is not null
        && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));

    /// <summary>
    /// A missing, zero or negative value falls back to the default, so 0 or -3 yields 90 days.
    /// </summary>
    public static int TokenDays(IConfiguration configuration) =>
        configuration.GetValue<int?>("Auth:DeviceTokenDays") is > 0 and var d ? d : DefaultTokenDays;

    /// <summary>
    /// Same fallback rule as TokenDays: any value that is not positive gives 5 sessions.
    /// </summary>
    public static int MaxSessions(IConfiguration configuration) =>
        configuration.GetValue<int?>("Auth:MaxDeviceSessions") is > 0 and var m ? m : DefaultMaxSessions;

    // ───────────────────────── relácie v JWT prihlásenia / request context ─────────────────────────

    /// <summary>Id relácie zariadenia z request JWT, alebo null, ak JWT nepatrí relácii zariadenia.</summary>
    public static Guid? SessionOf(ClaimsPrincipal? user) =>
        Guid.TryParse(user?.FindFirst(Claim)?.Value, out var id) ? id : null;

    /// <summary>IP volajúceho z transportu spojenia.</summary>
    public static string? ClientIp(HttpContext ctx) => ctx.Connection.RemoteIpAddress?.ToString();

    /// <summary>Revokuje reláciu len v pamäti – volajúci si uloží zmeny; idempotentné.</summary>
    public static void Revoke(DeviceSession s, string reason, string? revokedBy, DateTime now)
    {
        // A second revocation keeps the first time, actor and reason.
        if (s.RevokedAt is not null) return;
        s.RevokedAt = now;
        s.RevokedBy = revokedBy;
        s.RevokeReason = reason;
        // Every revocation also asks the device to wipe its local data.
        s.WipeRequested = true;
    }

    /// <summary>Hromadná revokácia všetkých aktívnych relácií účtu jedným UPDATEom.</summary>
    public static Task<int> RevokeAllAsync(AppDbContext db, Guid userId, string reason, string? revokedBy,
        DateTime now, CancellationToken ct = default) =>
        db.Set<DeviceSession>().Where(s => s.UserId == userId && s.RevokedAt == null).ExecuteUpdateAsync(s => s
            .SetProperty(x => x.RevokedAt, now)
            .SetProperty(x => x.RevokedBy, revokedBy)
            .SetProperty(x => x.RevokeReason, reason)
            .SetProperty(x => x.WipeRequested, true), ct);

    /// <summary>
    /// The reason strings must match those passed to Revoke or RevokeAllAsync. Any other reason
    /// gets the generic text.
    /// </summary>
    public static string RevokeDetail(string reason) => reason switch
    {
        "revoke_all" => "Zariadenie bolo odhlásené pri odhlásení zo všetkých zariadení.",
        "password_change" => "Zariadenie bolo odhlásené po zmene hesla – prihláste sa znova.",
        "deactivated" => "Účet bol deaktivovaný – obráťte sa na správcu.",
        "token_reuse" => "Zariadenie bolo odhlásené pre možné zneužitie prihlásenia – prihláste sa znova.",
        "limit" => "Zariadenie bolo odhlásené – prekročený počet prihlásených zariadení.",
        _ => "Zariadenie bolo odhlásené.",
    };

    /// <summary>
    /// The wipeRequested extension appears only when a value is passed, so Expired responses carry
    /// no wipe flag.
    /// </summary>
    public static ApiException Problem401(string code, string detail, bool? wipeRequested = null) =>
        new(StatusCodes.Status401Unauthorized, "Prístup zamietnutý", detail, null, code)
        {
            Extensions = wipeRequested is null ? null : new Dictionary<string, object?> { ["wipeRequested"] = wipeRequested.Value },
        };

    public static ApiException Revoked(DeviceSession s) =>
        Problem401("device_revoked", RevokeDetail(s.RevokeReason), s.WipeRequested);

    /// <summary>Jednotné 401 pre exspirované prihlásenie zariadenia.</summary>
    public static ApiException Expired() => Problem401("device_expired", ExpiredDetail);

    public static readonly TimeSpan PreviousTokenGrace = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan LastSeenWriteInterval = TimeSpan.FromMinutes(1);
    public static readonly TimeSpan AddressMailInterval = TimeSpan.FromHours(24);
    public static readonly TimeSpan RevokedRetention = TimeSpan.FromDays(90);
}
