/*
 * Receives signed partner webhook deliveries by HTTP POST and reports intake status on an admin
 * GET route. A delivery must pass, in order, a configured-secret check, a size cap, header shape
 * and a five-minute timestamp window, and an HMAC-SHA256 over "id.timestamp.body", before its JSON
 * is read. Accepted events are stored once per webhook id together with their raw bytes. A repeat
 * with identical bytes is acknowledged again, while the same id with different bytes gets 409.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Integrations.Vpds;

/// <summary>
/// VPDS partner notification endpoints. The receiver authenticates the raw body before parsing,
/// stores the event id and operational metadata idempotently, and acknowledges with 2xx.
/// </summary>
public static class VpdsNotifications
{
    /// <summary>
    /// A limit of 262,144 bytes applies both to the declared Content-Length and to the bytes
    /// actually read, so an absent or understated header cannot get past it.
    /// </summary>
    private const int MaxBytes = 262_144;

    /// <summary>Operational status.</summary>
    public static void MapAdmin(RouteGroupBuilder admin) =>
        admin.MapGet("/vpds", async (AppDbContext db, IConfiguration config, VpdsOptions options,
                CancellationToken ct) =>
        {
            // The query is only composed here, and each CountAsync below runs it as a separate
            // round-trip. Errors is a subset of Pending: rows not yet forwarded whose last HTTP
            // status was 400 or higher.
            var selections = db.VpdsSelections.AsNoTracking();
            return new Status(
                IntakeEnabled: options.Enabled,
                FsKeyConfigured: options.HasSigningKey,
                ForwardUrlConfigured: options.Destination() is not null,
                NotificationsConfigured: !string.IsNullOrWhiteSpace(config["Vpds:NotificationSecret"]),
                Pending: await selections.CountAsync(s => s.ForwardedAt == null, ct),
                Forwarded: await selections.CountAsync(s => s.ForwardedAt != null, ct),
                Errors: await selections.CountAsync(
                    s => s.ForwardedAt == null && s.LastHttpStatus >= 400, ct),
                Events: await db.VpdsPartnerEvents.AsNoTracking()
                    .OrderByDescending(e => e.ReceivedAt).Take(10)
                    .Select(e => new RecentEvent(e.EventType, e.IsTest, e.ReceivedAt))
                    .ToListAsync(ct));
        })
        .WithSummary("Stav príjmu výberov FS, odovzdania Vertecu a posledných partnerských udalostí")
        .Produces<Status>();

    public static void Map(RouteGroupBuilder group) =>
        group.MapPost("/notifications", Receive)
            .WithSummary("Prevziať podpísanú partnerskú udalosť Verteca");

    /// <summary>
    /// Nothing is parsed or written until the signature matches. The responses are 503 with no
    /// secret, 413 when oversized, 401 for bad headers or signature, 400 for malformed or
    /// mismatched JSON, 409 for a conflicting id reuse, and 200 otherwise.
    /// </summary>
    private static async Task<IResult> Receive(
        HttpRequest request, AppDbContext db, IConfiguration configuration, TimeProvider clock,
        CancellationToken ct)
    {
        var secret = configuration["Vpds:NotificationSecret"];
        if (string.IsNullOrWhiteSpace(secret))
        {
            // Without a secret no signature can be checked, so every delivery is refused until one
            // is configured.
            return TypedResults.StatusCode(StatusCodes.Status503ServiceUnavailable);
        }
        // The pattern is false when Content-Length is absent (null), so such bodies rely on the
        // read loop's own limit.
        if (request.ContentLength is > MaxBytes)
        {
            return TypedResults.StatusCode(StatusCodes.Status413PayloadTooLarge);
        }

        var id = request.Headers["webhook-id"].ToString();
        var timestamp = request.Headers["webhook-timestamp"].ToString();
        var now = clock.GetUtcNow();
        // The id must be 1–128 ASCII letters, digits, '-' or '_'. The timestamp must be plain
        // digits (NumberStyles.None rejects signs and spaces) within ±300 seconds of now. For
        // example, at now = 1,000,000, values from 999,700 to 1,000,300 pass.
        if (id.Length is 0 or > 128 || id.Any(c => !char.IsAsciiLetterOrDigit(c) && c is not '-' and not '_')
            || !long.TryParse(timestamp, System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out var sent)
            || sent < now.ToUnixTimeSeconds() - 300 || sent > now.ToUnixTimeSeconds() + 300)
        {
            return TypedResults.Unauthorized();
        }

        using var input = new MemoryStream();
        var buffer = new byte[8192];
        int read;
        while ((read = await request.Body.ReadAsync(buffer, ct)) > 0)
        {
            // The limit is checked before writing, so a body of exactly 262,144 bytes is accepted
            // and one more byte returns 413.
            if (input.Length + read > MaxBytes)
            {
                return TypedResults.StatusCode(StatusCodes.Status413PayloadTooLarge);
            }
            input.Write(buffer, 0, read);
        }
        var body = input.ToArray();

        using (var mac = System.Security.Cryptography.IncrementalHash.CreateHMAC(
            System.Security.Cryptography.HashAlgorithmName.SHA256,
            System.Text.Encoding.UTF8.GetBytes(secret)))
        {
            // Verify the raw bytes before parsing, storing, or deciding whether the event is
            // test/production.
            mac.AppendData(System.Text.Encoding.UTF8.GetBytes($"{id}.{timestamp}."));
            mac.AppendData(body);
            // For SHA-256 this yields 32 bytes, which matches the stack span size in Matches.
            var expected = mac.GetHashAndReset();
            // The header may repeat and each value may hold several tokens, and one matching token
            // is enough.
            var authenticated = request.Headers["webhook-signature"]
                .SelectMany(h => (h ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Any(token => Matches(token, expected));
            if (!authenticated)
            {
                return TypedResults.Unauthorized();
            }
        }

        VpdsPartnerEvent delivery;
        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(body);
            var data = document.RootElement;
            if (data.ValueKind != System.Text.Json.JsonValueKind.Object
                || Field(data, "eventId") != id)
            {
                return TypedResults.BadRequest();
            }
            var eventType = Field(data, "event");
            // A missing or non-string event yields null and fails this pattern. Otherwise 1–128
            // letters, digits, '-', '.' or '_' are allowed.
            if (eventType is not { Length: > 0 and <= 128 }
                || eventType.Any(c => !char.IsAsciiLetterOrDigit(c) && c is not '-' and not '.' and not '_'))
            {
                return TypedResults.BadRequest();
            }
            delivery = new VpdsPartnerEvent
            {
                Id = id,
                EventType = eventType,
                ProviderCompany = Guid.TryParse(Field(data, "companyId"), out var company)
                    ? company : null,
                IsTest = data.TryGetProperty("test", out var test)
                    && test.ValueKind == System.Text.Json.JsonValueKind.True,
                RawBody = body,
                ReceivedAt = now.UtcDateTime,
            };
        }
        catch (System.Text.Json.JsonException)
        {
            return TypedResults.BadRequest();
        }

        // Exact same identifier AND body is a duplicate. The same identifier with another body is
        // reported as a conflict rather than silently hiding the later event.
        var existing = await db.VpdsPartnerEvents.AsNoTracking()
            .Where(e => e.Id == id).Select(e => e.RawBody).SingleOrDefaultAsync(ct);
        if (existing is not null)
        {
            return Acknowledge(existing, body);
        }

        db.VpdsPartnerEvents.Add(delivery);
        try
        {
            await db.SaveChangesAsync(ct);
        }
        catch (DbUpdateException)
        {
            // Two deliveries raced; only an identical duplicate may 2xx-acknowledge.
            db.ChangeTracker.Clear();
            existing = await db.VpdsPartnerEvents.AsNoTracking()
                .Where(e => e.Id == id).Select(e => e.RawBody).SingleOrDefaultAsync(ct);
            if (existing is null)
            {
                // If no row with this id exists after the failure, the save failed for another
                // reason and the original exception propagates.
                throw;
            }
            return Acknowledge(existing, body);
        }
        return TypedResults.Ok(new { outcome = "received" });
    }

    /// <summary>
    /// The bodies are compared byte for byte. An identical body gets the same 200 as the first
    /// receipt, so a retried delivery looks successful to the sender.
    /// </summary>
    private static IResult Acknowledge(byte[] stored, byte[] body) =>
        stored.AsSpan().SequenceEqual(body)
            ? TypedResults.Ok(new { outcome = "received" })
            : TypedResults.Conflict();

    // JsonElement handles JSON escapes; missing/non-string fields are absent, not type exceptions.
    private static string? Field(System.Text.Json.JsonElement data, string name) =>
        data.TryGetProperty(name, out var value)
            && value.ValueKind == System.Text.Json.JsonValueKind.String
            ? value.GetString() : null;

    // Multiple space-separated tokens may be present. Decode into a fixed stack span and compare
    // every candidate in constant time.
    private static bool Matches(string token, byte[] expected)
    {
        // A token must be "v1," followed by base64 of exactly 32 bytes. Longer input fails
        // TryFromBase64Chars and shorter input leaves written below 32, so either returns false
        // before any comparison.
        if (!token.StartsWith("v1,", StringComparison.Ordinal))
        {
            return false;
        }
        Span<byte> actual = stackalloc byte[32];
        return Convert.TryFromBase64Chars(token.AsSpan(3), actual, out var written)
               && written == actual.Length
               && System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
                   expected, actual);
    }

    /// <summary>
    /// Status is the shape returned by the admin route, with the Events list limited to the ten
    /// newest events by ReceivedAt.
    /// </summary>
    public sealed record Status(bool IntakeEnabled, bool FsKeyConfigured,
        bool ForwardUrlConfigured, bool NotificationsConfigured, int Pending, int Forwarded,
        int Errors, List<RecentEvent> Events);
    public sealed record RecentEvent(string EventType, bool IsTest, DateTime ReceivedAt);
}
