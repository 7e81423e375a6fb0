/*
 * Carries an HTTP status, a Slovak title, an optional detail, per-field errors and a
 * machine-readable code from a handler out to ApiExceptionHandler, which writes them as a problem
 * response. The static factories fix the status and title for the common cases.
 */
namespace Briremex.Api.Infrastructure;

/// <summary>Throw from handlers; the middleware turns it into an RFC 7807 problem response.</summary>
public class ApiException(int status, string title, string? detail = null, Dictionary<string, string[]>? errors = null,
    string? errorCode = null) : Exception(title)
{
    public int Status { get; } = status;
    public string Title { get; } = title;
    public string? Detail { get; } = detail;
    public IDictionary<string, string[]>? Errors { get; } = errors;
    public string? Code { get; } = errorCode;
    public IDictionary<string, object?>? Extensions { get; init; }

    /// <summary>
    /// NotFound builds its detail from the caller's noun and defaults the code to not_found.
    /// BadRequest and Conflict leave the code null unless one is passed.
    /// </summary>
    public static ApiException NotFound(string what, string? code = null) => new(404, "Nenájdené", $"{what} neexistuje.", null, code ?? "not_found");
    public static ApiException BadRequest(string detail, string? code = null) => new(400, "Neplatná požiadavka", detail, null, code);
    public static ApiException Conflict(string detail, string? code = null) => new(409, "Konflikt", detail, null, code);
    public static ApiException Forbidden(string detail, string? code = null) => new(403, "Prístup zamietnutý", detail, null, code ?? "forbidden");
    public static ApiException Validation(Dictionary<string, string[]> errors) =>
        new(400, "Chyba validácie", "Skontrolujte zadané údaje.", errors, "validation");
}
