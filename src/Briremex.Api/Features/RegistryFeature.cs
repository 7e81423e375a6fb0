/*
 * Keeps a mail registry of incoming, outgoing and internal records, each numbered per year as
 * year/sequence. Validate checks the input's shape and ranges. ApplyAsync checks that the
 * referenced partner and document exist, then copies normalized values onto the entity.
 * SaveNumberedAsync assigns the number and saves, retrying when the unique index rejects a
 * sequence. Filter and Sort build list queries from the query string, and DocumentNumbersAsync
 * loads linked document numbers in one query for ToDto and Csv.
 */
using System.Text;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

// Kniha došlej a odoslanej pošty. Povinné údaje: číslo záznamu, dátum evidovania, smer,
// odosielateľ / adresát, vec. Číslo v tvare rok/poradie (2026/0001) v rámci firmy a roka.
public static class Registry
{
    public const int ExportLimit = 100_000;
    public const int MaxSubjectLength = 200;
    public const int MaxNameLength = 200;
    public const int MaxRetentionYears = 100;
    /// <summary>
    /// IsSequenceConflict looks for this name in exception messages, so it must match the database
    /// index name exactly or that provider's conflicts are not retried.
    /// </summary>
    public const string IndexName = "IX_RegistryRecords_CompanyId_Year_Sequence";

    // Slovenské popisy pre CSV export.
    public static readonly IReadOnlyDictionary<RegistryDirection, string> DirectionLabels = new Dictionary<RegistryDirection, string>
    {
        [RegistryDirection.Incoming] = "Došlý",
        [RegistryDirection.Outgoing] = "Odoslaný",
        [RegistryDirection.Internal] = "Interný",
    };
    /// <summary>
    /// Csv reads these maps by indexer, so each enum value that can be stored needs an entry here
    /// or the export throws.
    /// </summary>
    public static readonly IReadOnlyDictionary<RegistryDeliveryMethod, string> DeliveryLabels = new Dictionary<RegistryDeliveryMethod, string>
    {
        [RegistryDeliveryMethod.Post] = "Pošta",
        [RegistryDeliveryMethod.Email] = "E-mail",
        [RegistryDeliveryMethod.InPerson] = "Osobne",
        [RegistryDeliveryMethod.ElectronicMailbox] = "Elektronická schránka",
        [RegistryDeliveryMethod.Other] = "Iné",
    };
    public static readonly IReadOnlyDictionary<RegistryStatus, string> StatusLabels = new Dictionary<RegistryStatus, string>
    {
        [RegistryStatus.Open] = "Otvorený",
        [RegistryStatus.Resolved] = "Vybavený",
        [RegistryStatus.Archived] = "Uložený",
    };

    /// <summary>
    /// Uses the server's local date; ApplyAsync falls back to it when a non-open record has no
    /// resolution date.
    /// </summary>
    public static DateOnly Today() => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// The invariant culture keeps the digits ASCII. For example, (2026, 7) gives "2026/0007", and
    /// a sequence above 9999 simply prints more digits, as in "2026/12345".
    /// </summary>
    public static string FormatNumber(int year, int sequence) =>
        $"{year.ToString(System.Globalization.CultureInfo.InvariantCulture)}/{sequence.ToString("0000", System.Globalization.CultureInfo.InvariantCulture)}";

    // Najbližšie voľné poradové číslo v roku. Súbeh zachytí unikátny index a opakovanie v SaveNumberedAsync.
    public static async Task<int> NextSequenceAsync(AppDbContext db, int year)
    {
        // The cast to int? makes MaxAsync return null on a year with no records instead of
        // throwing, so the first record gets 1; with a maximum of 41 the next is 42.
        var max = await db.RegistryRecords.Where(x => x.Year == year).MaxAsync(x => (int?)x.Sequence);
        return (max ?? 0) + 1;
    }

    // Kolízia na unikátnom indexe čísla záznamu.
    public static bool IsSequenceConflict(DbUpdateException ex)
    {
        // Walks the whole exception chain because the provider's message usually sits on an inner
        // exception rather than on the DbUpdateException itself.
        for (Exception? e = ex; e is not null; e = e.InnerException)
        {
            var message = e.Message;
            if (message.Contains(IndexName, StringComparison.Ordinal))
                return true;
            // Covers SQLite, whose unique-violation message lists the columns rather than the
            // index name.
            if (message.Contains("UNIQUE constraint failed", StringComparison.Ordinal) && message.Contains("RegistryRecords.Sequence", StringComparison.Ordinal))
                return true;
        }
        return false;
    }

    // Pri kolízii čísla sa poradie odvodí znova a uloženie sa zopakuje.
    public static async Task SaveNumberedAsync(AppDbContext db, RegistryRecord x, int year)
    {
        // The loop has no exit condition. It ends by returning after a successful save, or by
        // letting the exception escape once the filter fails, either because attempts ran out or
        // because the error is not a sequence conflict.
        for (var attempt = 0; ; attempt++)
        {
            x.Year = year;
            // Each attempt re-reads the current maximum, so a number taken by a concurrent save is
            // skipped. The entity stays tracked after a failed save, and the next SaveChangesAsync
            // sends it again with the new values.
            x.Sequence = await NextSequenceAsync(db, year);
            x.Number = FormatNumber(year, x.Sequence);
            try
            {
                await db.SaveChangesAsync();
                return;
            }
            catch (DbUpdateException ex) when (attempt < SequenceRetry.Attempts && IsSequenceConflict(ex))
            {
                // Passes a 1-based attempt count, so the first retry waits with argument 1.
                await SequenceRetry.BackoffAsync(attempt + 1);
            }
        }
    }

    public static void Validate(RegistryRecordInput i)
    {
        var errors = new Dictionary<string, string[]>();
        // A missing date binds as DateOnly's default (year 1), which the range check alone would
        // also reject; the explicit default test keeps the intent visible.
        if (i.RegisteredAt == default || i.RegisteredAt.Year is < 1990 or > 2100)
            errors["registeredAt"] = new[] { "Dátum evidovania je povinný (rok 1990 – 2100)." };
        // Rejects numbers that match no member, for example a direction of 7 sent as an integer,
        // which would otherwise break the Csv label lookup.
        if (!Enum.IsDefined(i.Direction))
            errors["direction"] = new[] { "Smer musí byť Incoming, Outgoing alebo Internal." };
        if (!Enum.IsDefined(i.DeliveryMethod))
            errors["deliveryMethod"] = new[] { "Spôsob doručenia musí byť Post, Email, InPerson, ElectronicMailbox alebo Other." };
        if (!Enum.IsDefined(i.Status))
            errors["status"] = new[] { "Stav musí byť Open, Resolved alebo Archived." };
        if (string.IsNullOrWhiteSpace(i.Subject))
            errors["subject"] = new[] { "Vec je povinná." };
        else if (i.Subject.Trim().Length > MaxSubjectLength)
            errors["subject"] = new[] { $"Vec má najviac {MaxSubjectLength} znakov." };
        // Odosielatel (dosly) / adresat (odoslany) — partner alebo text. Vnutorny zaznam nemusi mat.
        if (i.PartnerId is null && i.Direction != RegistryDirection.Internal && string.IsNullOrWhiteSpace(i.CounterpartyName))
            errors["counterpartyName"] = new[] { i.Direction == RegistryDirection.Incoming
                ? "Pri došlom zázname zadajte odosielateľa (partnera alebo text)."
                : "Pri odoslanom zázname zadajte adresáta (partnera alebo text)." };
        else if ((i.CounterpartyName?.Trim().Length ?? 0) > MaxNameLength)
            errors["counterpartyName"] = new[] { $"Odosielateľ / adresát má najviac {MaxNameLength} znakov." };
        // Lengths are measured after trimming, matching what ApplyAsync stores.
        if ((i.ForeignNumber?.Trim().Length ?? 0) > 60)
            errors["foreignNumber"] = new[] { "Číslo cudzieho záznamu má najviac 60 znakov." };
        if ((i.AssignedTo?.Trim().Length ?? 0) > 120)
            errors["assignedTo"] = new[] { "Vybavuje má najviac 120 znakov." };
        if ((i.RegistryMark?.Trim().Length ?? 0) > 30)
            errors["registryMark"] = new[] { "Registratúrna značka má najviac 30 znakov." };
        if ((i.ValueMark?.Trim().Length ?? 0) > 10)
            errors["valueMark"] = new[] { "Znak hodnoty má najviac 10 znakov." };
        if ((i.Note?.Trim().Length ?? 0) > 2000)
            errors["note"] = new[] { "Poznámka má najviac 2000 znakov." };
        // Null means no retention period and passes; 0 is allowed.
        if (i.RetentionYears is int ry && (ry < 0 || ry > MaxRetentionYears))
            errors["retentionYears"] = new[] { $"Lehota uloženia musí byť 0 – {MaxRetentionYears} rokov." };
        // Only checked when a registration date exists. Equal dates pass, while registering on 10
        // March and resolving on 9 March fails.
        if (i.ResolvedAt is { } resolved && i.RegisteredAt != default && resolved < i.RegisteredAt)
            errors["resolvedAt"] = new[] { "Dátum vybavenia nemôže byť pred dátumom evidovania." };
        // All field errors are collected first, so one response reports every invalid field.
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    // Kontrola existencie partnera a dokladu; otvorený záznam nemá dátum vybavenia.
    // Number/Year/Sequence nastavuje server.
    public static async Task ApplyAsync(AppDbContext db, RegistryRecord x, RegistryRecordInput i)
    {
        var errors = new Dictionary<string, string[]>();
        Partner? partner = null;
        if (i.PartnerId is { } partnerId)
        {
            // The full partner is loaded rather than only checked for existence because its Name
            // is the fallback counterparty text.
            partner = await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == partnerId);
            if (partner is null) errors["partnerId"] = new[] { "Partner neexistuje." };
        }
        if (i.DocumentId is { } d && !await db.Documents.AnyAsync(d2 => d2.Id == d))
            errors["documentId"] = new[] { "Doklad neexistuje." };
        if (errors.Count > 0) throw ApiException.Validation(errors);

        // Nothing on x changes until both lookups pass. Subject relies on Validate having already
        // rejected a blank value.
        x.RegisteredAt = i.RegisteredAt;
        x.Direction = i.Direction;
        x.Subject = i.Subject.Trim();
        x.PartnerId = i.PartnerId;
        // Denormalizovaný snapshot: zadaný text, inak meno partnera.
        x.CounterpartyName = !string.IsNullOrWhiteSpace(i.CounterpartyName)
            ? i.CounterpartyName.Trim()
            : partner?.Name ?? "";
        // Clean turns blank optional text into null, so empty and missing values are stored the
        // same way.
        x.ForeignNumber = Clean(i.ForeignNumber);
        x.DeliveryMethod = i.DeliveryMethod;
        x.AssignedTo = Clean(i.AssignedTo);
        x.Status = i.Status;
        // An open record never keeps a resolution date. Otherwise the input date wins, then the
        // stored one, then today; for example, editing a resolved record without a date keeps its
        // earlier date.
        x.ResolvedAt = i.Status != RegistryStatus.Open ? i.ResolvedAt ?? x.ResolvedAt ?? Today() : null;
        // Marks are stored uppercase, so " a5 " becomes "A5".
        x.RegistryMark = Clean(i.RegistryMark)?.ToUpperInvariant();
        x.ValueMark = Clean(i.ValueMark)?.ToUpperInvariant();
        x.RetentionYears = i.RetentionYears;
        x.DocumentId = i.DocumentId;
        x.Note = Clean(i.Note);
    }

    private static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    public static IQueryable<RegistryRecord> Filter(IQueryable<RegistryRecord> query, HttpRequest req)
    {
        // Values that fail to parse are ignored rather than rejected. Enum names match
        // case-insensitively, and Enum.TryParse also accepts numeric strings such as "1".
        if (int.TryParse(req.Query["year"], out var year))
            query = query.Where(x => x.Year == year);
        if (Enum.TryParse(req.Query["direction"], true, out RegistryDirection direction))
            query = query.Where(x => x.Direction == direction);
        if (Enum.TryParse(req.Query["status"], true, out RegistryStatus status))
            query = query.Where(x => x.Status == status);
        if (Guid.TryParse(req.Query["documentId"], out var documentId))
            query = query.Where(x => x.DocumentId == documentId);
        if (Guid.TryParse(req.Query["partnerId"], out var partnerId))
            query = query.Where(x => x.PartnerId == partnerId);
        // The term is trimmed, and a whitespace-only search adds no filter. Whether Contains is
        // case-sensitive depends on the database collation.
        if (req.Query["search"].FirstOrDefault() is { Length: > 0 } search && search.Trim() is { Length: > 0 } term)
            query = query.Where(x => x.Number.Contains(term) || x.Subject.Contains(term) || x.CounterpartyName.Contains(term)
                || x.ForeignNumber != null && x.ForeignNumber.Contains(term) || x.AssignedTo != null && x.AssignedTo.Contains(term)
                || x.RegistryMark != null && x.RegistryMark.Contains(term) || x.Note != null && x.Note.Contains(term));
        return query;
    }

    /// <summary>
    /// Ties break on Sequence in the same direction. "number" sorts by Year then Sequence instead
    /// of comparing strings. Any other key falls back to newest number first and ignores desc.
    /// </summary>
    public static IOrderedQueryable<RegistryRecord> Sort(IQueryable<RegistryRecord> query, string sort, bool desc)
    {
        return sort switch
        {
            "registeredAt" => desc ? query.OrderByDescending(x => x.RegisteredAt).ThenByDescending(x => x.Sequence) : query.OrderBy(x => x.RegisteredAt).ThenBy(x => x.Sequence),
            "subject" => desc ? query.OrderByDescending(x => x.Subject).ThenByDescending(x => x.Sequence) : query.OrderBy(x => x.Subject).ThenBy(x => x.Sequence),
            "counterpartyName" => desc ? query.OrderByDescending(x => x.CounterpartyName).ThenByDescending(x => x.Sequence) : query.OrderBy(x => x.CounterpartyName).ThenBy(x => x.Sequence),
            "direction" => desc ? query.OrderByDescending(x => x.Direction).ThenByDescending(x => x.Sequence) : query.OrderBy(x => x.Direction).ThenBy(x => x.Sequence),
            "status" => desc ? query.OrderByDescending(x => x.Status).ThenByDescending(x => x.Sequence) : query.OrderBy(x => x.Status).ThenBy(x => x.Sequence),
            "resolvedAt" => desc ? query.OrderByDescending(x => x.ResolvedAt).ThenByDescending(x => x.Sequence) : query.OrderBy(x => x.ResolvedAt).ThenBy(x => x.Sequence),
            "number" => desc ? query.OrderByDescending(x => x.Year).ThenByDescending(x => x.Sequence) : query.OrderBy(x => x.Year).ThenBy(x => x.Sequence),
            _ => query.OrderByDescending(x => x.Year).ThenByDescending(x => x.Sequence),
        };
    }

    // Čísla zviazaných dokladov podľa ich Id.
    public static async Task<Dictionary<Guid, string>> DocumentNumbersAsync(AppDbContext db, IReadOnlyCollection<RegistryRecord> items)
    {
        // Distinct ids keep the single IN query small when several records point to the same
        // document.
        var ids = items.Where(x => x.DocumentId != null).Select(x => x.DocumentId!.Value).Distinct().ToList();
        // Skips the database round trip when no record links a document.
        if (ids.Count == 0) return new Dictionary<Guid, string>();
        // Documents that no longer exist get no entry, and ToDto and Csv then show no number for
        // them.
        return await db.Documents.AsNoTracking().Where(d => ids.Contains(d.Id)).ToDictionaryAsync(d => d.Id, d => d.Number);
    }

    public static RegistryRecordDto ToDto(RegistryRecord x, IReadOnlyDictionary<Guid, string> documentNumbers) =>
        new(x.Id, x.Year, x.Sequence, x.Number, x.RegisteredAt, x.Direction, x.Subject, x.PartnerId, x.CounterpartyName,
            x.ForeignNumber, x.DeliveryMethod, x.AssignedTo, x.Status, x.ResolvedAt, x.RegistryMark, x.ValueMark, x.RetentionYears,
            x.DocumentId, x.DocumentId is { } did && documentNumbers.TryGetValue(did, out var docNum) ? docNum : null, x.Note);

    // Export knihy do CSV: UTF-8 s BOM, oddeľovač bodkočiarka, CSV injection
    // (=, +, -, @ na začiatku) je ošetrená apostrofom.
    public static byte[] Csv(IEnumerable<RegistryRecord> items, IReadOnlyDictionary<Guid, string> documentNumbers)
    {
        var sb = new StringBuilder();
        // The BOM lets spreadsheet programs detect UTF-8. The header's column order must stay in
        // step with the fields array below.
        sb.Append('\uFEFF').Append("Číslo;Dátum evidovania;Smer;Odosielateľ / adresát;Vec;Číslo cudzieho záznamu;Spôsob doručenia;Vybavuje;Stav;Dátum vybavenia;Registratúrna značka;Znak hodnoty;Lehota uloženia (roky);Doklad;Poznámka\r\n");
        foreach (var x in items)
        {
            var fields = new[]
            {
                x.Number, Date(x.RegisteredAt), DirectionLabels[x.Direction], x.CounterpartyName, x.Subject,
                x.ForeignNumber ?? "", DeliveryLabels[x.DeliveryMethod], x.AssignedTo ?? "", StatusLabels[x.Status],
                x.ResolvedAt is { } r ? Date(r) : "", x.RegistryMark ?? "", x.ValueMark ?? "", x.RetentionYears?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "",
                x.DocumentId is { } did && documentNumbers.TryGetValue(did, out var docNum) ? docNum : "", x.Note ?? "",
            };
            // Rows end with CRLF, like the header.
            sb.Append(string.Join(';', fields.Select(Cell))).Append("\r\n");
        }
        return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>
    /// No zero padding: 5 March 2026 gives "5. 3. 2026".
    /// </summary>
    private static string Date(DateOnly d) => $"{d.Day}. {d.Month}. {d.Year}";

    private static string Cell(string s)
    {
        // Runs before quoting, so "=SUM(A1)" becomes "'=SUM(A1)". A negative number such as "-5"
        // also gets the apostrophe.
        if (s.Length > 0 && s[0] is '=' or '+' or '-' or '@') s = "'" + s;
        // Quotes only cells containing the separator, a quote or a line break, and doubles inner
        // quotes; a"b;c becomes "a""b;c".
        if (s.IndexOfAny(new[] { ';', '"', '\n', '\r' }) < 0) return s;
        return "\"" + s.Replace("\"", "\"\"") + "\"";
    }
}
