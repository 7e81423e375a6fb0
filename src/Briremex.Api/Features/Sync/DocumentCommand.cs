using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Sync;

/// <summary>
/// One unit of device work. While it is ambient, <see cref="NextId"/> derives IDs from the
/// command and per-entity counters, so a retry replays onto the same rows.
/// </summary>
public sealed record DocumentCommand(Guid Id, Guid LeaseId, Guid DeviceId, long Seq, DateTime OccurredAt, bool IsLocal, string? BaseVersion = null)
{
    public const string Schema = "documents-v1";

    /// <summary>
    /// AsyncLocal flows across awaits, so code awaited inside a Begin scope still sees the command.
    /// </summary>
    private static readonly AsyncLocal<DocumentCommand?> Ambient = new();
    private readonly Dictionary<string, int> counters = new(StringComparer.Ordinal);

    public static DocumentCommand? Current => Ambient.Value;

    /// <summary>Authoritative timestamp for every global business value written while this command is ambient.</summary>
    public static DateTime Now => Current?.OccurredAt ?? DateTime.UtcNow;
    public const string BaseHeader = "X-Briremex-Base";

    /// <summary>Provisional number for a locally-created draft. Unique per device/lease/command.</summary>
    public string ProvisionalRef =>
        $"T-{DeviceId.ToString("N")[..4].ToUpperInvariant()}-{LeaseId.ToString("N")[..8].ToUpperInvariant()}-{Seq:D4}";

    public static IDisposable Begin(DocumentCommand command)
    {
        var before = Ambient.Value;
        Ambient.Value = command;
        // The returned scope restores the previous command, so nested Begin calls must be disposed
        // innermost first.
        return new Scope(before);
    }

    /// <summary>Deterministic ID for a secondary row created while handling the ambient command.</summary>
    public static Guid NextId(string entity)
    {
        // Without an ambient command there is nothing to replay, so a fresh random version 7 ID is
        // enough.
        if (Current is not { } command) return Guid.CreateVersion7();
        var n = command.counters.GetValueOrDefault(entity);
        command.counters[entity] = n + 1;
        // HMAC keyed by the command Id over "entity/n" gives the same bytes on a retry only if
        // NextId is called for each entity in the same order.
        var bytes = System.Security.Cryptography.HMACSHA256.HashData(command.Id.ToByteArray(bigEndian: true), System.Text.Encoding.UTF8.GetBytes($"{entity}/{n.ToString(System.Globalization.CultureInfo.InvariantCulture)}"));
        Span<byte> ms = stackalloc byte[8];
        // The first six bytes become the low 48 bits of OccurredAt in Unix milliseconds, so IDs
        // sort by command time like version 7 GUIDs.
        System.Buffers.Binary.BinaryPrimitives.WriteInt64BigEndian(ms, new DateTimeOffset(DateTime.SpecifyKind(command.OccurredAt, DateTimeKind.Utc)).ToUnixTimeMilliseconds());
        ms[2..].CopyTo(bytes.AsSpan());
        // Sets the version nibble to 7 and the variant bits to 10, keeping the hash-derived ID a
        // well-formed version 7 GUID.
        bytes[6] = (byte)((bytes[6] & 0x0F) | 0x70);
        bytes[8] = (byte)((bytes[8] & 0x3F) | 0x80);
        return new Guid(bytes.AsSpan(0, 16), bigEndian: true);
    }

    public static bool Supports(HttpRequest req)
    {
        var s = (req.Path.Value ?? "").Trim('/').Split('/');
        if (s.Length < 2 || s[0] != "api" || s[1] != "documents") return false;
        bool IsBoolean(string v) => bool.TryParse(v, out _);
        if (s.Length == 2 && HttpMethods.IsPost(req.Method))
            return req.Query.All(kv => kv.Key is "issue" or "post" && kv.Value.Count == 1 && IsBoolean(kv.Value[0]!));
        // Otherwise only PUT /api/documents/{id} or POST /api/documents/{id}/issue|post, without a
        // query, with a hyphenated Guid.
        return req.Query.Count == 0 && s.Length >= 3 && Guid.TryParseExact(s[2], "D", out _)
            && (s.Length == 3 && HttpMethods.IsPut(req.Method)
                || s.Length == 4 && s[3] is "issue" or "post" && HttpMethods.IsPost(req.Method));
    }

    public static async Task<string?> BaseVersionAsync(AppDbContext db, HttpRequest request, Guid leaseId, CancellationToken ct)
    {
        var s = (request.Path.Value ?? "").Trim('/').Split('/');
        if (s.Length < 3 || !Guid.TryParse(s[2], out var id)) return null;
        var doc = await db.Documents.Include(x => x.Items).Include(x => x.Payments).SingleOrDefaultAsync(x => x.Id == id, ct)
            ?? throw ApiException.NotFound("Doklad", null);
        // A document already in this lease needs no base; any other gets its hash for the
        // comparison in CheckAndAdopt.
        return doc.OfflineLeaseId == leaseId ? null : Version(db, doc);
    }

    /// <summary>
    /// SHA-256 over this document, its items and its payments (each ordered by Id), one
    /// array of property name/value pairs per row.
    /// </summary>
    private static string Version(AppDbContext db, Document doc)
    {
        using var stream = new MemoryStream();
        using var json = new System.Text.Json.Utf8JsonWriter(stream);
        void Row(object row)
        {
            json.WriteStartArray();
            // Ordinal order, independent of culture.
            foreach (var p in db.Entry(row).Properties.OrderBy(x => x.Metadata.Name, StringComparer.Ordinal))
            {
                json.WriteStringValue(p.Metadata.Name);
                // Invariant formats keep the hash stable across cultures; G29 drops trailing
                // zeros, so 1.50 and 1.5 hash alike.
                json.WriteStringValue(p.CurrentValue switch
                {
                    null => null,
                    decimal x => x.ToString("G29", System.Globalization.CultureInfo.InvariantCulture),
                    DateTime x => x.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    DateOnly x => x.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
                    byte[] x => Convert.ToBase64String(x),
                    var x => Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture)
                });
            }
            json.WriteEndArray();
        }
        json.WriteStartArray();
        Row(doc);
        foreach (var item in doc.Items.OrderBy(x => x.Id)) Row(item);
        foreach (var payment in doc.Payments.OrderBy(x => x.Id)) Row(payment);
        json.WriteEndArray();
        // The writer buffers internally, so it must be flushed before the stream bytes are hashed.
        json.Flush();
        // GetBuffer can be longer than the written data, so only Length bytes are hashed.
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream.GetBuffer().AsSpan(0, (int)stream.Length)));
    }

    /// <summary>
    /// Adopts a document into the command's lease, or refuses. Only unlocked drafts or issued
    /// documents of a supported type whose content still matches the command's base version
    /// are adopted.
    /// </summary>
    public static void CheckAndAdopt(AppDbContext db, Document doc)
    {
        if (Current is not { } command || doc.OfflineLeaseId == command.LeaseId) return;
        if (doc.Status is not (DocumentStatus.Draft or DocumentStatus.Issued) || doc is not
            {
                IsLocked: false, VatLocked: false, ImportKey: null, PaysDocumentId: null,
                IsOpeningItem: false, IsEkasaSummary: false, EkasaRegisterId: null, EkasaReceiptId: null
            }
            || !SupportedType(doc.Type))
            throw Unavailable();
        // Version never returns null, so a command with no base version always conflicts here.
        if (command.BaseVersion != Version(db, doc))
            throw ApiException.Conflict(
                "Doklad sa od prevzatia zmenil. Skontrolujte aktuálny doklad na serveri.",
                "offline_document_changed");
        doc.OfflineLeaseId = command.LeaseId;
        // Issued sales invoices are adopted without a pending issue; drafts and other issued types
        // get one only for local commands.
        doc.PendingIssue = command.IsLocal && (doc.Status == DocumentStatus.Draft || !IsSalesInvoice(doc.Type));
    }

    private static bool SupportedType(DocumentType type) => IsSalesInvoice(type)
        || type is DocumentType.ReceivedInvoice or DocumentType.CashExpense or DocumentType.CreditNote
            or DocumentType.ReceivedCreditNote or DocumentType.CashReceipt;

    public static ApiException Unavailable() => ApiException.Conflict("Túto operáciu možno vykonať iba online.", "offline_not_allowed");

    public static bool IsSalesInvoice(DocumentType t) =>
        t is DocumentType.Invoice or DocumentType.IssuedProforma;

    /// <summary>Input gate for document saves while a command is ambient.</summary>
    public static void ValidateInput(Briremex.Api.Features.Documents.DocumentInput input, Document? existing = null)
    {
        // Outside a replayed command every input is allowed.
        if (Current is null) return;
        if (!SupportedType(input.Type))
            throw Unavailable();
        // Only a received invoice may carry a manual number; the provisional and the stored number pass through.
        if (!string.IsNullOrWhiteSpace(input.Number)
            && input.Type is not DocumentType.ReceivedInvoice
            && input.Number != existing?.ProvisionalRef && input.Number != existing?.Number)
            throw ApiException.Conflict("Ručné číslo je offline povolené iba pre prijatú faktúru.", "offline_not_allowed");
        // Register receipts and their daily summaries are online only.
        if (input.EkasaReceiptId is not null || input.IsEkasaSummary || input.EkasaRegisterId.HasValue || input.EkasaSentAt.HasValue)
            throw Unavailable();
    }

    private sealed class Scope(DocumentCommand? before) : IDisposable
    {
        public void Dispose() => Ambient.Value = before;
    }
}
