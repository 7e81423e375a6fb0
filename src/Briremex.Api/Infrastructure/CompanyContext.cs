using System.Security.Claims;

namespace Briremex.Api.Infrastructure;

/// <summary>Company scope for the current request:
/// 1. the company an API key is bound to, for API-key calls;
/// 2. falling back to the X-Company-Id header;
/// 3. falling back to Guid.Empty, which matches no rows.
/// The result is cached once the request is authenticated.</summary>
public class CompanyContext(IHttpContextAccessor accessor) : ICompanyContext
{
    Guid? _cached;

    public Guid CompanyId
    {
        get
        {
            // Once cached, the value never changes for this instance.
            if (_cached is { } cached) return cached;
            var http = accessor.HttpContext;
            var stamped = ApiKeyPrincipal.CompanyOf(http?.User);
            // A key's company overrides any X-Company-Id header, so a key cannot reach another
            // company.
            if (stamped is { } k) { _cached = k; return k; }
            var fromHeader = Guid.TryParse(
                http?.Request.Headers["X-Company-Id"].FirstOrDefault(), out var id) ? id : Guid.Empty;
            // Cached only once the request is authenticated (or when there is no HttpContext). A
            // read made before authentication is recomputed, so it cannot pin the header value
            // ahead of an API-key principal.
            if (http is null || http.User.Identity?.IsAuthenticated == true) _cached = fromHeader;
            return fromHeader;
        }
    }
    public Guid RequireCompany()
    {
        // A missing or unparsable header arrives here as Guid.Empty.
        if (CompanyId == Guid.Empty)
            throw ApiException.BadRequest("Chýba hlavička X-Company-Id (otvorená firma).", "company_required");
        return CompanyId;
    }
    public string? UserEmail => ChangeAuthor.Of(accessor.HttpContext?.User);
}

/// <summary>Who is making the change, for audit trails. Resolution order: the author an API key
/// acts for (via ApiKeyPrincipal), then the signed-in principal (email, then subject), with an
/// impersonator marker so a jumped session reads "admin (ako X)". Null when nobody is signed in.</summary>
public static class ChangeAuthor
{
    public static string? Of(System.Security.Claims.ClaimsPrincipal? u)
    {
        // An unauthenticated principal gives null even if it carries claims.
        if (u is null || u.Identity?.IsAuthenticated != true) return null;
        if (ApiKeyPrincipal.AuthorOf(u) is { } author) return author;
        var who = u.FindFirst(ClaimTypes.Email)?.Value
            ?? u.FindFirst("email")?.Value
            ?? u.FindFirst(ClaimTypes.NameIdentifier)?.Value
            ?? u.FindFirst("sub")?.Value;
        return Impersonated(u, who);
    }

    /// <summary>A jumped session reads «impersonator (ako X)», so audit entries say support acted.</summary>
    public static string? Impersonated(System.Security.Claims.ClaimsPrincipal u, string? who)
    {
        var impersonator = u.FindFirst(TokenService.ImpersonatorClaim)?.Value;
        // An empty impersonator claim is ignored. A null "who" still produces the marker, with
        // nothing after "ako".
        return impersonator is { Length: > 0 } ? $"{impersonator} (ako {who})" : who;
    }
}
