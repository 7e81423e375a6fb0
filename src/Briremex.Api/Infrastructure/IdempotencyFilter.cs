using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Metadata;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Sync;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// Endpoint metadata opting a mutating route into <see cref="IdempotencyFilter"/>: the client
/// may send an Idempotency-Key header and a retry with a stored key returns the ORIGINAL
/// response instead of posting twice.
/// </summary>
public sealed class IdempotentMetadata;

/// <summary>Registers <see cref="IdempotencyFilter"/> on the marked route. Must run INSIDE
/// company resolution — ICompanyContext then holds the resolved company; unmarked routes are
/// untouched.</summary>
public static class IdempotencyEndpoints
{
    /// <summary>
    /// The filter and its marker metadata are always added together.
    /// </summary>
    public static RouteHandlerBuilder Idempotent(this RouteHandlerBuilder builder)
        => builder.AddEndpointFilter<IdempotencyFilter>().WithMetadata(new IdempotentMetadata());
}

/// <summary>
/// Per-company idempotency for document POSTs, keyed by the Idempotency-Key header and limited
/// to 2xx responses with a JSON body. Calls running under a <see cref="DocumentCommand"/> bypass it.
///
/// Protects against the timeout case: the client lost the response but the server posted, so
/// the retry must not insert a second document. Records live 24 hours (expired ones are swept
/// when the next record is stored); a key reused for a different request within the window is
/// a 409. Payloads larger than <see cref="MaxBodyBytes"/> are served normally but not stored.
/// When storing the record fails (a concurrent retry stored it first), the result is served
/// un-stored.
/// </summary>
public sealed class IdempotencyFilter(IOptions<Microsoft.AspNetCore.Http.Json.JsonOptions> json, TimeProvider clock)
    : IEndpointFilter
{
    /// <summary>Request header carrying the client-generated idempotency key.</summary>
    public const string Header = "Idempotency-Key";
    /// <summary>Response header set (to "true") when a stored response is served without re-running the handler.</summary>
    public const string ReplayedHeader = "Idempotent-Replayed";
    public static readonly TimeSpan Retention = TimeSpan.FromHours(24);
    public const int MaxKeyLength = 128;
    public const int MaxBodyBytes = 256 * 1024;

    public async ValueTask<object?> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        var http = context.HttpContext;
        // Under a DocumentCommand nothing is looked up or stored, and the handler simply runs.
        if (DocumentCommand.Current is not null) return await next(context);
        var key = http.Request.Headers[Header].FirstOrDefault()?.Trim();
        // A whitespace-only key trims to empty and counts as absent.
        if (string.IsNullOrEmpty(key)) return await next(context); // opt-in: no key, no guarantee
        if (key.Length > MaxKeyLength)
            throw ApiException.BadRequest($"Hlavička {Header} má najviac {MaxKeyLength} znakov.", "idempotency_key_invalid");

        var db = http.RequestServices.GetRequiredService<AppDbContext>();
        // Records are scoped per company, so the same key used by two companies never collides.
        var companyId = http.RequestServices.GetRequiredService<ICompanyContext>().RequireCompany();
        var now = clock.GetUtcNow().UtcDateTime;
        // The query is left out of the fingerprint. The same path with a different query therefore
        // fails the hash comparison and gets a 409, not a replay.
        var fingerprint = $"{http.Request.Method} {http.Request.Path}"; // method and path; the query goes into the hash
        var hash = RequestHash(fingerprint, http.Request.QueryString.Value, context.Arguments, json.Value.SerializerOptions);

        var records = db.Set<IdempotencyRecord>();
        // An expired record is not a hit: the handler runs again, and the sweep below removes the
        // stale row before the new insert.
        var existing = await records.AsNoTracking().FirstOrDefaultAsync(r => r.CompanyId == companyId && r.Key == key);
        if (existing is not null && existing.ExpiresAt > now)
        {
            if (existing.Fingerprint != fingerprint || existing.RequestHash != hash)
                throw ApiException.Conflict($"Kľúč {Header} „{key}“ už bol použitý pre inú požiadavku – každé nové volanie potrebuje vlastný kľúč.", "idempotency_key_reused");
            // On replay the handler is never invoked. The stored JSON text is served exactly as it
            // was saved.
            return Respond(http, existing.StatusCode, existing.Location, existing.ResponseBody, true);
        }

        var result = await next(context);
        var (status, location, value) = Describe(result);
        // Non-2xx results, null results (204) and non-JSON IResults (status 0) are returned
        // untouched and never stored, so a retry re-runs them.
        if (value is null || status is < 200 or >= 300) return result; // nothing storable (errors always re-run)

        var body = JsonSerializer.Serialize(value, value.GetType(), json.Value.SerializerOptions);
        // The limit counts UTF-8 bytes, not characters: 256 * 1024 = 262,144 bytes.
        if (Encoding.UTF8.GetByteCount(body) <= MaxBodyBytes)
        {
            // The sweep has no company filter and deletes expired rows of every company.
            await records.Where(r => r.ExpiresAt <= now).ExecuteDeleteAsync(); // cheap sweep while we're in here
            var record = new IdempotencyRecord
            {
                CompanyId = companyId, Key = key, Fingerprint = fingerprint, RequestHash = hash,
                StatusCode = status, Location = location, ResponseBody = body, CreatedAt = now, ExpiresAt = now + Retention,
            };
            db.Add(record);
            var audit = db.AuditEnabled;
            // The flag is restored in finally, even when the save throws.
            db.AuditEnabled = false; // idempotency bookkeeping is not audited
            // Detaching keeps a later SaveChanges on this context from retrying the failed insert.
            // Exceptions other than DbUpdateException propagate.
            try { await db.SaveChangesAsync(); }
            catch (DbUpdateException) { db.Entry(record).State = EntityState.Detached; } // concurrent retry won the race
            finally { db.AuditEnabled = audit; }
        }
        // The fresh response also goes through Respond, so the first and any replayed response
        // carry the same body, status and Location. Only replays get the replayed header.
        return Respond(http, status, location, body, false);
    }

    /// <summary>Re-serve a stored response with exactly the status/Location the original produced.</summary>
    private static IResult Respond(HttpContext http, int status, string? location, string body, bool replayed)
    {
        if (location is not null) http.Response.Headers.Location = location;
        if (replayed) http.Response.Headers[ReplayedHeader] = "true";
        return Results.Content(body, "application/json; charset=utf-8", statusCode: status);
    }

    /// <summary>Status, optional Location and body of a handler result. null → 204 without a body,
    /// an IResult carrying a value → its status (200 by default) and value, any other IResult →
    /// not storable, a plain object → 200 with it as the body.</summary>
    private static (int Status, string? Location, object? Value) Describe(object? result)
    {
        if (result is null) return (StatusCodes.Status204NoContent, null, null);
        if (result is IValueHttpResult v)
            return (((result as IStatusCodeHttpResult)?.StatusCode) ?? StatusCodes.Status200OK,
                result.GetType().GetProperty("Location")?.GetValue(result) as string, v.Value);
        if (result is IResult) return (0, null, null); // file/redirect/problem: no storable JSON body
        return (StatusCodes.Status200OK, null, result);
    }

    /// <summary>SHA-256 (Base64) over the fingerprint, the query string and the handler's
    /// arguments: simple values by their invariant text, records as JSON; anything else
    /// (services, HttpContext, ...) is left out.</summary>
    private static string RequestHash(string fingerprint, string? query, IList<object?> arguments, JsonSerializerOptions options)
    {
        // Newlines keep the fields apart. A null query appends nothing.
        var sb = new StringBuilder(fingerprint).Append('\n').Append(query);
        foreach (var arg in arguments)
        {
            // A null argument adds nothing, so it hashes the same as an omitted one.
            if (arg is null) continue;
            // Invariant culture keeps the hash independent of server culture, e.g. decimal 1.5
            // always becomes "1.5".
            if (arg is Guid or string or bool or int or long or decimal or DateOnly or DateTime)
                sb.Append('\n').Append(Convert.ToString(arg, CultureInfo.InvariantCulture));
            else if (arg.GetType().GetMethod("<Clone>$") is not null) // records only
                sb.Append('\n').Append(JsonSerializer.Serialize(arg, arg.GetType(), options));
        }
        // A 32-byte digest encodes to 44 Base64 characters.
        return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString())));
    }
}
