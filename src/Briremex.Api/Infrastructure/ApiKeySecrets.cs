using System.Security.Cryptography;
using System.Text;
using Briremex.Api.Infrastructure.Hosting;

namespace Briremex.Api.Infrastructure;

/// <summary>API keys of a company: <c>usk_</c> + 40 random characters, presented in the
/// <c>X-Api-Key</c> header or as <c>Authorization: ApiKey usk_…</c>; only the SHA-256 hash is stored.</summary>
public static class ApiKeySecrets
{
    public const string Prefix = "usk_";
    public const string Header = "X-Api-Key";
    public const int SecretChars = 40;
    /// <summary>The public part of a key (prefix + the first characters of the secret), shown in lists and logs.</summary>
    public const int DisplayPrefixLength = 12;

    /// <summary>
    /// 62 characters. IsWellFormed checks the secret against this same set, so removing a character
    /// makes existing keys that use it malformed.
    /// </summary>
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    public static string Generate() => Prefix + RandomNumberGenerator.GetString(Alphabet, SecretChars);

    /// <summary>
    /// Unsalted and deterministic, so a key can be found by equality on the stored hash. Forty
    /// characters from 62 give about 238 random bits.
    /// </summary>
    public static string Hash(string secret) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(secret)));

    /// <summary>
    /// With the "usk_" prefix this is the prefix plus the first 8 secret characters.
    /// </summary>
    public static string DisplayPrefix(string secret) => secret.Length <= DisplayPrefixLength ? secret : secret[..DisplayPrefixLength];

    /// <summary>
    /// Exactly 44 characters: "usk_" plus 40 from the alphabet. The prefix comparison is
    /// case-sensitive.
    /// </summary>
    public static bool IsWellFormed(string? s) =>
        s is not null
        && s.Length == Prefix.Length + SecretChars
        && s.StartsWith(Prefix, StringComparison.Ordinal)
        && s.AsSpan(Prefix.Length).IndexOfAnyExcept(Alphabet.AsSpan()) < 0;

    /// <summary>The key the request presents: the X-Api-Key header, or an Authorization header with the
    /// ApiKey scheme or a bearer value that looks like a key; null when the request carries none (JWT or anonymous).</summary>
    public static string? Presented(HttpRequest request)
    {
        // X-Api-Key wins over Authorization, and only its first value is read.
        var header = request.Headers[Header].FirstOrDefault()?.Trim();
        if (!string.IsNullOrEmpty(header)) return header;
        var authorization = request.Headers.Authorization.FirstOrDefault()?.Trim();
        if (string.IsNullOrEmpty(authorization)) return null;
        var space = authorization.IndexOf(' ');
        // A bare token without a scheme is not taken as a key.
        if (space < 0) return null;
        var scheme = authorization[..space];
        var value = authorization[(space + 1)..].Trim();
        // An ApiKey-scheme value is returned even when malformed. The API-key handler then rejects
        // it instead of handing it to JWT.
        if (scheme.Equals("ApiKey", StringComparison.OrdinalIgnoreCase)) return value;
        // A bearer value counts as a key only with the case-sensitive "usk_" prefix. Every other
        // bearer token stays on the JWT path.
        return scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase) && value.StartsWith(Prefix, StringComparison.Ordinal)
            ? value : null;
    }

    /// <summary>Rate-limit partition of the presented key (per key), null without a key.</summary>
    public static string? RateLimitPartition(HttpRequest request) =>
        Presented(request) is { } key ? "api-key:" + Hash(key) : null;

    /// <summary>Rate-limit partition of the client that presents a key (per address), null without a key.</summary>
    public static string? ClientPartition(HttpRequest request) =>
        Presented(request) is null ? null : "api-key-client:" + ClientAddress.Key(request.HttpContext.Connection.RemoteIpAddress);
}
