/*
 * Stores each accepted JSON body once as a VpdsSelection row, keyed by a hash of body and
 * x-pds-secret header, and reports readiness. Receive checks size, header and media type, buffers
 * the body, then uses Signed to decide whether the header is a valid signature. Signed rows are
 * stored ready for a first attempt, while unsigned ones enter a quarantine capped at
 * MaxQuarantined, which Ready also checks.
 */
using System.Data.Common;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Infrastructure;
using Briremex.Api.Infrastructure.Hosting;

namespace Briremex.Api.Features.Integrations.Vpds;

public static class VpdsSelections
{
    const int MaxBytes = 65536;
    public const int MaxQuarantined = 2048;
    /// <summary>
    /// Unsigned rows stored while no signing key is set; signed rows never match because they get a
    /// NextAttemptAt.
    /// </summary>
    static IQueryable<Domain.VpdsSelection> Unchecked(AppDbContext db) =>
        db.VpdsSelections.Where(s => s.ForwardedAt == null && s.Attempts == 0 && s.NextAttemptAt == null && s.LastHttpStatus == null);
    static IQueryable<Domain.VpdsSelection> Refused(AppDbContext db) => db.VpdsSelections.Where(s => s.ForwardedAt == null && s.Attempts == 0 && s.LastHttpStatus == 403);
    public static async Task<IResult> Ready(AppDbContext db, VpdsOptions options, CancellationToken ct)
    {
        try
        {
            // With a key set, unsigned bodies count as refused rather than unchecked, so only a
            // database probe is needed; without one, a full quarantine yields 503.
            if (options.HasSigningKey) await db.VpdsSelections.AnyAsync(ct);
            else if (await Unchecked(db).CountAsync(ct) >= MaxQuarantined) return Results.StatusCode(503);
        }
        catch (Exception e) when (e is DbException or TimeoutException) { return Results.StatusCode(503); }
        return Results.Ok(new { status = "ready" });
    }
    internal static bool Signed(byte[] raw, string signature, VpdsOptions options)
    {
        // 128 hex characters decode to 64 bytes, the SHA-512 length.
        if (!options.HasSigningKey || signature.Length != 128 || !signature.All(char.IsAsciiHexDigit)) return false;
        using var signed = IncrementalHash.CreateHash(HashAlgorithmName.SHA512);
        signed.AppendData(raw);
        signed.AppendData(System.Text.Encoding.UTF8.GetBytes(options.FsKey));
        // Compares SHA-512 of the body followed by UTF-8 FsKey against the decoded header, in
        // fixed time.
        return CryptographicOperations.FixedTimeEquals(signed.GetHashAndReset(), Convert.FromHexString(signature));
    }
    public static async Task<IResult> Receive(HttpRequest request, AppDbContext db, VpdsOptions options, VpdsQuarantineQuota quota, TimeProvider clock, CancellationToken requestAborted)
    {
        // The read loop enforces the same cap when Content-Length is absent or understated.
        if (request.ContentLength > MaxBytes) return Results.StatusCode(413);
        if (!request.Headers.TryGetValue("x-pds-secret", out var secrets) || secrets.Count != 1) return Results.StatusCode(403);
        var suppliedPdsSecret = secrets[0];
        if (suppliedPdsSecret is not { Length: 128 } || !suppliedPdsSecret.All(char.IsAsciiHexDigit)) return Results.StatusCode(403);
        var rawContentType = request.ContentType ?? "application/json";
        if (rawContentType.Length > 160 || !MediaTypeHeaderValue.TryParse(rawContentType, out var contentType) ||
            !string.Equals(contentType.MediaType, "application/json", StringComparison.OrdinalIgnoreCase)) return Results.StatusCode(415);
        using var buffer = new MemoryStream();
        var chunk = new byte[8192];
        while (await request.Body.ReadAsync(chunk, requestAborted) is > 0 and var n)
        {
            // Eight full 8192-byte chunks reach exactly 65536 and pass; one more byte makes 65537
            // and returns 413.
            if (buffer.Length + n > MaxBytes) return Results.StatusCode(413);
            buffer.Write(chunk, 0, n);
        }
        // Treat inbound JSON as immutable bytes: no parser, encoder, escape,
        // case or locale step may modify the PDS-supplied body.
        var raw = buffer.ToArray();
        using var digest = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        digest.AppendData(raw);
        digest.AppendData(Convert.FromHexString(suppliedPdsSecret));
        // The same body with a different header gives a different id; an exact repeat is found as
        // a duplicate.
        var id = Convert.ToHexStringLower(digest.GetHashAndReset());
        var signed = Signed(raw, suppliedPdsSecret, options);
        var rejected = options.HasSigningKey && !signed;
        IResult Received() => rejected ? Results.StatusCode(403) : Results.Ok(new { status = "received" });
        var now = clock.GetUtcNow().UtcDateTime;
        // Database work uses its own 30-second token, not requestAborted, so a client disconnect
        // cannot cancel a write midway.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        var ct = timeout.Token;
        db.AuditEnabled = false;
        if (await db.VpdsSelections.AnyAsync(s => s.Id == id, ct)) return Received();
        // Only unsigned bodies draw on the per-address daily quota; with a key configured the
        // caller sees 403 instead of 429.
        if (!signed && !quota.TryTake(ClientAddress.Key(request.HttpContext.Connection.RemoteIpAddress), now, options.QuarantinePerAddressPerDay))
        {
            SecurityEvents.RateLimited(request.HttpContext, "vpds_quarantine");
            return Results.StatusCode(rejected ? 403 : 429);
        }
        await using var tx = await db.Database.BeginTransactionAsync(ct);
        if (!signed)
        {
            // An exclusive transaction-scoped lock serializes the recheck and cap count with the
            // insert, so concurrent unsigned posts cannot both pass the cap; the SQL Server branch
            // throws if the lock is not granted within 5 seconds.
            if (db.Database.IsNpgsql()) await db.Database.ExecuteSqlRawAsync("SELECT pg_advisory_xact_lock(855069642591934)", ct);
            else if (db.Database.IsSqlServer()) await db.Database.ExecuteSqlRawAsync("DECLARE @r int; EXEC @r=sp_getapplock @Resource='VpdsSelectionQuarantine', @LockMode='Exclusive', @LockOwner='Transaction', @LockTimeout=5000; IF @r<0 THROW 51100,'VPDS quarantine unavailable',1", ct);
            if (await db.VpdsSelections.AnyAsync(s => s.Id == id, ct)) return Received();
            if (await (rejected ? Refused(db) : Unchecked(db)).CountAsync(ct) >= MaxQuarantined) return Results.StatusCode(rejected ? 403 : 503);
        }
        // Signed rows are scheduled at once; rejected rows get 403 so they count as Refused, not
        // Unchecked.
        db.VpdsSelections.Add(new() { Id = id, RawBody = raw, Signature = suppliedPdsSecret, ContentType = rawContentType, ReceivedAt = now,
            NextAttemptAt = signed ? now : null, LastHttpStatus = rejected ? 403 : null });
        try
        {
            await db.SaveChangesAsync(ct); await tx.CommitAsync(ct);
        }
        catch (DbUpdateException)
        {
            await tx.RollbackAsync(CancellationToken.None); db.ChangeTracker.Clear();
            // If a row with this id now exists, the failure was a lost race and counts as
            // received; otherwise the error propagates.
            if (!await db.VpdsSelections.AnyAsync(s => s.Id == id, ct)) throw;
        }
        return Received();
    }
}
