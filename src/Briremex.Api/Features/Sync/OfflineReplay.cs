/*
 * Lets document endpoints replay commands recorded while a device was offline, and blocks certain
 * online writes while a company has an active offline lease. Guard runs first: requests without
 * the offline header may hit CheckOnlineWriter; requests with it are parsed into a
 * DocumentCommand, their body is buffered and hashed, and the result is stored in
 * HttpContext.Items. OfflineDocumentFilter, attached by OfflineDocument(), reads that entry. It
 * answers repeated commands from a stored OfflineReceipt and enforces strictly increasing times
 * per device. Otherwise it runs the handler under DocumentCommand.Begin and commits a receipt and
 * audit entry in one transaction.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Sync;

public static class OfflineReplay
{
    public const string Header = "X-Briremex-Offline";
    /// <summary>
    /// 4 MiB, that is 4,194,304 bytes; checked against the declared Content-Length and again
    /// against the bytes actually read.
    /// </summary>
    public const int MaxBytes = 4 * 1024 * 1024;

    /// <summary>
    /// Hash is the hex SHA-256 of operation, base version and body; Path holds the operation
    /// string, not only the URL path.
    /// </summary>
    internal sealed record Request(DocumentCommand Command, string Hash, string Body, string Path);

    public static async Task Guard(HttpContext http, Func<Task> next)
    {
        var req = http.Request;
        if (!req.Headers.ContainsKey(Header))
        {
            // The online check runs only for authenticated write methods outside an active
            // command, and only when Replica:WriteEnabled is true; a missing setting reads as
            // false.
            if (DocumentCommand.Current is null && req.Method is not "GET" and not "HEAD" and not "OPTIONS" &&
                (http.User.Identity?.IsAuthenticated ?? false) &&
                http.RequestServices.GetRequiredService<IConfiguration>().GetValue<bool>("Replica:WriteEnabled"))
                await CheckOnlineWriter(http);
            await next(); return;
        }
        // An offline header on an endpoint without OfflineDocumentEndpoint metadata is refused
        // rather than treated as an online write.
        if (!DocumentCommand.Supports(req) ||
            http.GetEndpoint()?.Metadata.GetMetadata<OfflineDocumentEndpoint>() is null)
            throw DocumentCommand.Unavailable();
        var db = http.RequestServices.GetRequiredService<AppDbContext>();
        var device = (await OfflineLeases.Access(http, db, http.RequestAborted)).Item3;
        // Headers are validated before the body is read, so a malformed header fails without
        // buffering anything.
        var command = ReadHeaders(http, device);
        // A missing Content-Length compares as false, so chunked bodies are limited only by the
        // loop below.
        if (req.ContentLength > MaxBytes) throw TooLarge();
        var original = req.Body;
        await using var bytes = new MemoryStream();
        var chunk = new byte[16 * 1024];
        int read;
        while ((read = await original.ReadAsync(chunk, http.RequestAborted)) > 0)
        {
            // Checked before writing, so the buffer never exceeds MaxBytes; with exactly 4 MiB
            // buffered, one more byte gives 413.
            if (bytes.Length + read > MaxBytes) throw TooLarge();
            bytes.Write(chunk, 0, read);
        }
        // Includes the query string, for example "POST /api/documents?post=true", so the same body
        // sent to a different query hashes differently.
        var operation = $"{req.Method} {req.Path}{req.QueryString}";
        using var sha = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        // A null base version concatenates as an empty string, giving "operation\n\n" before the
        // body bytes.
        sha.AppendData(Encoding.UTF8.GetBytes(operation + "\n" + command.BaseVersion + "\n"));
        // GetBuffer can be longer than the data, so only the first Length bytes are hashed and
        // decoded.
        sha.AppendData(bytes.GetBuffer(), 0, (int)bytes.Length);
        http.Items[typeof(Request)] = new Request(command, Convert.ToHexString(sha.GetHashAndReset()),
            Encoding.UTF8.GetString(bytes.GetBuffer(), 0, (int)bytes.Length), operation);
        // Rewound so the handler reads the buffered body from its start.
        bytes.Position = 0;
        req.Body = bytes;
        // The original stream is put back even when the handler throws.
        try { await next(); } finally { req.Body = original; }
    }

    /// <summary>
    /// Kým má firma aktívny offline prenájom, online zápisy do denníka, uzávierok, číselných radov a
    /// účtovanie dokladov sú zamietnuté. Rovnako sú zamietnuté úpravy dokladov, ktoré drží offline prenájom.
    /// Ostatné online zápisy prechádzajú.
    /// </summary>
    private static async Task CheckOnlineWriter(HttpContext http)
    {
        // For example "/API/Documents/{id}/issue" becomes ["api","documents","{id}","issue"]; a
        // null path gives an empty array and returns at once.
        var segments = http.Request.Path.Value?.Trim('/').ToLowerInvariant().Split('/') ?? [];
        if (segments.Length < 2 || segments[0] != "api") return;
        var document = segments[1] == "documents";
        // The word tests match any segment, so "/api/invoices/x/post" is protected too. For
        // documents a query post or issue that parses as true, such as "True", also counts.
        var protectedOp = segments[1] is "journal" or "closings" or "year-end" or "vat-closings"
                or "vat-summary-closings" or "number-series" || segments.Contains("post") || segments.Contains("unpost")
                || segments.Contains("bulk-post") || segments.Contains("post-due") ||
            (document && (segments.Contains("issue") || segments.Contains("renumber") || segments.Contains("payments") ||
                new[] { "post", "issue" }.Any(k => bool.TryParse(http.Request.Query[k], out var v) && v)));
        Guid id = Guid.Empty;
        // Any write under /api/documents/{guid} is a candidate; id stays Guid.Empty otherwise.
        var documentMutate = document && segments.Length >= 3 && Guid.TryParse(segments[2], out id);
        if (!protectedOp && !documentMutate) return;
        var db = http.RequestServices.GetRequiredService<AppDbContext>();
        if (db.CurrentCompanyId == Guid.Empty) return;
        var now = http.RequestServices.GetRequiredService<TimeProvider>().GetUtcNow().UtcDateTime;
        if (await OfflineLeases.Active(db, db.CurrentCompanyId, now)
                .AsNoTracking().FirstOrDefaultAsync(http.RequestAborted) is not { } lease) return;
        // Protected operations are blocked by any active lease without a query. Other document
        // writes are blocked only when that document carries this lease's id.
        if (protectedOp || await db.Documents.AnyAsync(
                d => d.Id == id && d.OfflineLeaseId == lease.LeaseId, http.RequestAborted))
            throw OfflineLeases.Locked(http, lease.ExpiresAt, now);
    }

    private static ApiException TooLarge() => new(StatusCodes.Status413PayloadTooLarge,
        "Doklad je príliš veľký", null, null, "offline_body_too_large");

    private static DocumentCommand ReadHeaders(HttpContext http, Guid device)
    {
        var req = http.Request;
        var values = new Dictionary<string, string>(StringComparer.Ordinal);
        // Exactly one header value; the header repeated on several lines is rejected.
        if (req.Headers[Header].Count != 1) throw InvalidHeader();
        // Format is "key=value;key=value"; Split with a limit of 2 keeps any '=' inside a value,
        // and TryAdd rejects duplicate keys, which are case-sensitive.
        foreach (var item in req.Headers[Header].ToString().Split(';'))
        {
            var pair = item.Trim().Split('=', 2);
            if (pair.Length != 2 || !values.TryAdd(pair[0], pair[1])) throw InvalidHeader();
        }
        // The schema is checked first, so a mismatch answers 409 sync_epoch_changed instead of
        // 400.
        if (values.GetValueOrDefault("schema") != DocumentCommand.Schema)
            throw ApiException.Conflict("Verzia offline schémy sa nezhoduje so serverom.", "sync_epoch_changed");
        // A count of four plus the three lookups means exactly schema, lease, seq and at.
        // NumberStyles.None rejects signs and spaces in seq. AssumeUniversal reads an offset-less
        // time as UTC.
        if (values.Count != 4 || req.Headers["Idempotency-Key"].Count != 1
            || !Guid.TryParseExact(req.Headers["Idempotency-Key"].ToString(), "D", out var operation) || operation == Guid.Empty
            || !Guid.TryParseExact(values.GetValueOrDefault("lease"), "D", out var lease) || lease == Guid.Empty
            || !long.TryParse(values.GetValueOrDefault("seq"), NumberStyles.None, CultureInfo.InvariantCulture, out var sequence) || sequence <= 0
            || !DateTimeOffset.TryParse(values.GetValueOrDefault("at"), CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var stamped))
            throw InvalidHeader();
        // The optional base version must be one 64-character hex string; upper-casing matches the
        // uppercase output of Convert.ToHexString.
        var baseValues = req.Headers[DocumentCommand.BaseHeader];
        if (baseValues.Count > 1 || (baseValues.Count == 1 &&
            (baseValues[0] is not { Length: 64 } b || !b.All(Uri.IsHexDigit))))
            throw InvalidHeader();
        return new DocumentCommand(operation, lease, device, sequence, stamped.UtcDateTime, false,
            baseValues.FirstOrDefault()?.ToUpperInvariant());
    }
    private static ApiException InvalidHeader() =>
        ApiException.BadRequest("Neplatná hlavička offline príkazu.", "offline_header_invalid");
}

public sealed class OfflineDocumentEndpoint;

public static class OfflineDocumentExtensions
{
    /// <summary>
    /// The metadata lets Guard accept the offline header for this endpoint; the filter does the
    /// replay handling.
    /// </summary>
    public static RouteHandlerBuilder OfflineDocument(this RouteHandlerBuilder builder) =>
        builder.WithMetadata(new OfflineDocumentEndpoint()).AddEndpointFilter<OfflineDocumentFilter>();
}

public sealed class OfflineDocumentFilter(Microsoft.Extensions.Options.IOptions<Microsoft.AspNetCore.Http.Json.JsonOptions> json,
    TimeProvider clock) : IEndpointFilter
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Usage", "EF1002:Risk of vulnerability to SQL injection.",
        Justification = "All values are interpolated as SQL parameters; no user-provided SQL text is executed raw.")]
    public async ValueTask<object?> InvokeAsync(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
    {
        var http = context.HttpContext;
        var req = http.Request;
        if (!http.Items.TryGetValue(typeof(OfflineReplay.Request), out var prior))
        {
            // Without a Guard entry, header-bearing requests inside an active command are refused;
            // all others run the handler unchanged.
            if (DocumentCommand.Current is null) return await next(context);
            if (req.Headers.ContainsKey(OfflineReplay.Header)) throw DocumentCommand.Unavailable();
            return await next(context);
        }
        var info = (OfflineReplay.Request)prior!;
        var command = info.Command;
        var db = http.RequestServices.GetRequiredService<AppDbContext>();
        var user = (await OfflineLeases.Access(http, db, http.RequestAborted)).Item2;
        DateTime? previous;
        var company = (await OfflineLeases.Access(http, db, http.RequestAborted)).Item1;
        // This transaction only reads and is disposed without a commit, so no lock is held while
        // the handler runs.
        await using (var readTx = await db.Database.BeginTransactionAsync(http.RequestAborted))
        {
            // A live session without a replayed command yet has LastSequenceAt NULL: only a missing row is revoked.
            var now = clock.GetUtcNow().UtcDateTime;
            // Only a missing live row is null here; the projected object exists even when
            // LastSequenceAt is null.
            previous = (await db.Set<DeviceSession>().AsNoTracking()
                    .Where(d => d.Id == command.DeviceId && d.RevokedAt == null && d.ExpiresAt > now)
                    .Select(d => new { d.LastSequenceAt }).FirstOrDefaultAsync(http.RequestAborted)
                     ?? throw new ApiException(StatusCodes.Status401Unauthorized, "Relácia zariadenia už nie je platná.", null, null, "device_revoked")).LastSequenceAt;
            // The fallback by device, lease and sequence catches a sequence number reused under a
            // new command id.
            var receipt = await db.Set<OfflineReceipt>().AsNoTracking().FirstOrDefaultAsync(
                              r => r.Id == command.Id, http.RequestAborted)
                          ?? await db.Set<OfflineReceipt>().AsNoTracking().FirstOrDefaultAsync(
                              r => r.DeviceId == command.DeviceId && r.LeaseId == command.LeaseId && r.Seq == command.Seq,
                              http.RequestAborted);
            if (receipt is not null)
            {
                // A match on every field, hash included, replays the stored response without
                // running the handler; any difference is 409.
                if (receipt.Id != command.Id || receipt.DeviceId != command.DeviceId ||
                    receipt.Seq != command.Seq || receipt.UserId != user ||
                    receipt.CompanyId != company || receipt.Path != info.Path ||
                    receipt.RequestHash != info.Hash)
                    throw ApiException.Conflict("Offline príkaz rovnakého ID patrí inému zápisu.", "offline_replay_mismatch");
                return Response(http, receipt);
            }
            // A null previous makes the comparison false, so a device's first command passes; an
            // equal time is rejected.
            if (command.OccurredAt <= previous) throw ApiException.Conflict(
                "Offline príkaz nie je v zariadeniach v poradí. Obnovte online zápis a skúste znovu.", "offline_order_conflict");
        }
        object? result;
        try
        {
            using (DocumentCommand.Begin(command)) result = await next(context);
        }
        catch (ApiException ex) when (ex.Status is >= 400 and < 500 and not StatusCodes.Status409Conflict)
        {
            // A refusal the handler throws is stored as a returned one is; nothing of the handler is saved.
            db.ChangeTracker.Clear();
            var problem = new Microsoft.AspNetCore.Mvc.ProblemDetails { Status = ex.Status, Title = ex.Title, Detail = ex.Detail };
            if (ex.Errors is not null) problem.Extensions["errors"] = ex.Errors;
            if (ex.Code is not null) problem.Extensions["code"] = ex.Code;
            result = TypedResults.Problem(problem);
        }
        // A returned 409 also leaves no receipt and no sequence claim.
        if (result is IStatusCodeHttpResult { StatusCode: StatusCodes.Status409Conflict }) return result;
        await using var tx = await db.Database.BeginTransactionAsync(http.RequestAborted);
        // The lease must be active at the command's own OccurredAt time, not at the current time.
        var lease = await OfflineLeases.Active(db, company, command.OccurredAt)
            .FirstOrDefaultAsync(l => l.LeaseId == command.LeaseId, http.RequestAborted)
            ?? throw OfflineLeases.Locked(http, command.OccurredAt, clock.GetUtcNow().UtcDateTime);
        // Looked up again inside the write transaction, since a concurrent request may have
        // recorded the same command since the first check.
        var done = await db.Set<OfflineReceipt>().FirstOrDefaultAsync(
                       r => r.Id == command.Id, http.RequestAborted)
                   ?? await db.Set<OfflineReceipt>().FirstOrDefaultAsync(
                       r => r.DeviceId == command.DeviceId && r.LeaseId == command.LeaseId && r.Seq == command.Seq,
                       http.RequestAborted);
        if (done is not null)
        {
            if (done.Id != command.Id || done.DeviceId != command.DeviceId ||
                done.Seq != command.Seq || done.UserId != user || done.CompanyId != company ||
                done.Path != info.Path || done.RequestHash != info.Hash)
                throw ApiException.Conflict("Offline príkaz rovnakého ID patrí inému zápisu.", "offline_replay_mismatch");
            return Response(http, done);
        }
        var session = await db.Set<DeviceSession>().FirstOrDefaultAsync(
            d => d.Id == command.DeviceId && d.RevokedAt == null && d.ExpiresAt > clock.GetUtcNow().UtcDateTime,
            http.RequestAborted) ?? throw new ApiException(StatusCodes.Status401Unauthorized, "Relácia zariadenia už nie je platná.", null, null, "device_revoked");
        var nowUtc = clock.GetUtcNow().UtcDateTime;
        // The conditional update claims the time slot in one statement. With a stored 10:00:05, a
        // command at 10:00:05 updates zero rows and gets 409.
        if (await db.Set<DeviceSession>()
                .Where(d => d.Id == command.DeviceId && (d.LastSequenceAt == null || d.LastSequenceAt < command.OccurredAt))
                .ExecuteUpdateAsync(s => s.SetProperty(d => d.LastSequenceAt, command.OccurredAt), http.RequestAborted) == 0)
            throw ApiException.Conflict(
                "Offline príkaz nie je v zariadeniach v poradí. Obnovte online zápis a skúste znovu.", "offline_order_conflict");
        // Keeps the tracked session equal to the value the update just wrote.
        session.LastSequenceAt = command.OccurredAt;
        // The lease's authorized document wins; otherwise the first changed Document below becomes
        // the audit target.
        var target = (await OfflineLeases.AuthorizedDocument(http, db, command.LeaseId, http.RequestAborted))?.Id;
        // The effective date is the calendar date of the client's UTC time.
        var effective = command.OccurredAt.Date;
        var receiptEntry = db.Set<OfflineReceipt>().Add(new OfflineReceipt
        {
            Id = command.Id, LeaseId = command.LeaseId, DeviceId = command.DeviceId, UserId = user,
            CompanyId = company, Seq = command.Seq, ClientAt = command.OccurredAt, ReceivedAt = nowUtc,
            EffectiveDate = effective,
            Path = info.Path, RequestHash = info.Hash,
            Status = (result as IStatusCodeHttpResult)?.StatusCode ?? http.Response.StatusCode,
            Response = (result as IValueHttpResult)?.Value is null ? null :
                System.Text.Json.JsonSerializer.Serialize((result as IValueHttpResult)!.Value,
                    json.Value.SerializerOptions),
            Location = result?.GetType().GetProperty("Location")?.GetValue(result) as string,
        });
        // Ensures the handler's edits appear as modified entries before they are listed.
        db.ChangeTracker.DetectChanges();
        var changed = db.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged && e.State != EntityState.Detached && e.Entity is not OfflineReceipt && e.Entity is not DeviceSession && e.Entity is not OfflineLease).Select(e => e.Entity.GetType().Name).ToList();
        target ??= db.ChangeTracker.Entries<Document>().FirstOrDefault(
            e => e.State != EntityState.Unchanged)?.Entity.Id;
        // The first save writes the handler's changes and the receipt; the audit entry follows in
        // a second save inside the same transaction.
        await db.SaveChangesAsync(http.RequestAborted);
        db.Audit("OfflineSequence", "OfflineReceipt", command.Id.ToString(), null,
            new Dictionary<string, string>
            {
                ["device"] = command.DeviceId.ToString(),
                ["sequence"] = command.Seq.ToString(CultureInfo.InvariantCulture),
                ["lease"] = command.LeaseId.ToString(),
                ["offlineAt"] = command.OccurredAt.ToString("O", CultureInfo.InvariantCulture),
                ["status"] = receiptEntry.Entity.Status.ToString(CultureInfo.InvariantCulture),
                ["method"] = http.Request.Method,
                ["path"] = info.Path,
                ["changed"] = string.Join(",", changed.Distinct()),
                ["target"] = target?.ToString() ?? "",
            }, company);
        await db.SaveChangesAsync(http.RequestAborted);
        await tx.CommitAsync(http.RequestAborted);
        // The fresh result is built from the receipt exactly as a replay is, so first and repeated
        // responses match.
        return Response(http, receiptEntry.Entity);
    }

    /// <summary>
    /// Rebuilds a response from stored values: statuses under 400 are sent as JSON, others as
    /// problem JSON, and a null body is sent empty.
    /// </summary>
    private static IResult Response(HttpContext http, OfflineReceipt receipt)
    {
        if (receipt.Location is not null) http.Response.Headers.Location = receipt.Location;
        return Results.Content(receipt.Response,
            receipt.Status < StatusCodes.Status400BadRequest ? "application/json; charset=utf-8" : "application/problem+json; charset=utf-8",
            statusCode: receipt.Status);
    }
}
