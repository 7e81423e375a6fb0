using System.Security.Claims;
using Briremex.Api.Domain;

namespace Briremex.Api.Infrastructure;

/// <summary>The principal of a request authenticated by an API key: the key, its company, its scope
/// and the author that audit entries name. It has no user and no role.</summary>
public static class ApiKeyPrincipal
{
    public const string KeyClaim = "api_key";
    public const string CompanyClaim = "api_key_company";
    public const string ScopeClaim = "api_key_scope";
    public const string AuthorClaim = "api_key_author";

    /// <summary>
    /// The author claim holds only the key's name and display prefix, never the secret.
    /// ChangeAuthor prefers it over any email.
    /// </summary>
    public static ClaimsPrincipal Create(ApiKey key) => new(new ClaimsIdentity(
    [
        new Claim(KeyClaim, key.Id.ToString()),
        new Claim(CompanyClaim, key.CompanyId.ToString()),
        new Claim(ScopeClaim, key.Scope.ToString()),
        new Claim(AuthorClaim, $"API kľúč {key.Name} ({key.Prefix}…)"),
        new Claim(ClaimTypes.Name, key.Name),
    ], ApiKeyAuthenticationHandler.Scheme));

    /// <summary>
    /// Any principal with the key claim counts as an API-key caller.
    /// </summary>
    public static bool IsApiKey(ClaimsPrincipal? user) => user?.FindFirst(KeyClaim) is not null;

    /// <summary>
    /// A null user, a missing claim or an unparsable value all give null.
    /// </summary>
    public static Guid? CompanyOf(ClaimsPrincipal? user) =>
        Guid.TryParse(user?.FindFirst(CompanyClaim)?.Value, out var id) ? id : null;

    public static ApiKeyScope? ScopeOf(ClaimsPrincipal? user) =>
        Enum.TryParse<ApiKeyScope>(user?.FindFirst(ScopeClaim)?.Value, out var scope) ? scope : null;

    public static string? AuthorOf(ClaimsPrincipal? user) => user?.FindFirst(AuthorClaim)?.Value;
}
