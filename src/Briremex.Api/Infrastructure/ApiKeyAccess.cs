using Briremex.Api.Domain;

namespace Briremex.Api.Infrastructure;

/// <summary>What an API key may call: never sign-in, users, companies, API keys, demo or import;
/// elsewhere the rights of its scope per permission module (<see cref="Permissions"/>).</summary>
public static class ApiKeyAccess
{
    /// <summary>
    /// Each entry blocks the path itself and everything below it.
    /// </summary>
    private static readonly string[] ForbiddenPrefixes =
        ["/auth", "/users", "/user-groups", "/companies", "/api-keys", "/demo", "/import", "/superadmin", "/admin"];

    /// <summary>
    /// Matching is by whole segment and ignores case: "/users" and "/Users/5" are blocked,
    /// "/usersettings" is not.
    /// </summary>
    public static bool IsForbidden(string path) =>
        ForbiddenPrefixes.Any(p => path.Equals(p, StringComparison.OrdinalIgnoreCase)
                                   || path.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase));

    /// <summary>Whether an operation (its route template below /api) can be called with an API key at all.</summary>
    public static bool MayCall(string template) => !IsForbidden(template) && !Permissions.IsExempt(template);

    /// <summary>Read: reading everywhere; Bookkeeper: writing in accounting, invoicing, stock, assets, catalogues
    /// and reports, reading the settings, no payroll; Full: everything.</summary>
    public static Dictionary<string, AccessLevel> Rights(ApiKeyScope scope) =>
        Permissions.Modules.ToDictionary(m => m, m => scope switch
        {
            ApiKeyScope.Full => AccessLevel.Everything,
            ApiKeyScope.Bookkeeper => m switch { "nastavenia" => AccessLevel.Light, "mzdy" => AccessLevel.None, _ => AccessLevel.Write },
            _ => AccessLevel.Light,
        });

    /// <summary>
    /// Any scope other than Full or Bookkeeper reads as read-only. This matches Rights, where the
    /// same fallback gets Light access.
    /// </summary>
    public static string ScopeLabel(ApiKeyScope scope) => scope switch
    {
        ApiKeyScope.Full => "Plný prístup",
        ApiKeyScope.Bookkeeper => "Účtovník",
        _ => "Čítanie",
    };
}
