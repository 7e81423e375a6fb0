/*
 * Tracks serial-numbered pieces (quantity 1) and quantity-carrying batches per stock item, and
 * links them to the stock movements that receive and issue them. ValidateAsync and Apply handle
 * editing a single record. Filter, LookupsAsync and ToDto serve listings: LookupsAsync loads item,
 * movement and document data in at most three queries, so ToDto can map each row without further
 * database access. SyncMovementAsync reconciles a movement's serial lines. Receipts delete and
 * recreate their unissued rows, while other non-adjustment movements return earlier issues and
 * re-issue from stock through Issue, which splits a batch on a partial issue. No method here calls
 * SaveChanges, so all changes stay tracked in the context.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Evidencia výrobných čísiel a šarží skladových kariet.
///
/// Výrobné číslo je kus s množstvom 1, šarža nesie množstvo. Príjemka zakladá šarže podľa čísiel/kódov
/// na riadku, ostatné pohyby (okrem korekcie) ťahajú množstvo z existujúcich šarží na sklade (FIFO).
/// </summary>
public static class StockSerials
{
    /// <summary>
    /// Shared limit for both serial numbers and batch codes, checked in ValidateAsync and again per
    /// entry in CheckLine.
    /// </summary>
    public const int MaxCodeLength = 60;
    public const int MaxNoteLength = 500;
    /// <summary>Okno, v ktorom sa šarža označí ako „končiaca“.</summary>
    public const int ExpiringSoonDays = 30;

    /// <summary>
    /// Every code comparison in this file goes through this helper, so a whitespace-only value
    /// counts as missing and " SN-1 " is stored and matched as "SN-1".
    /// </summary>
    public static string? Trim(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>Popisok šarže bez kontextu karty: <c>Výrobné číslo SN-001</c> / <c>Šarža B-2026-05</c>.</summary>
    public static string Label(StockSerial x) =>
        x.SerialNumber is not null ? $"Výrobné číslo {x.SerialNumber}" : $"Šarža {x.BatchCode}";

    /// <summary>
    /// Only rows still on stock can be expired, and the comparison is strict, so a batch whose
    /// expiry is today is not yet expired; Filter's "expired" query repeats this same rule in SQL
    /// form.
    /// </summary>
    public static bool IsExpired(StockSerial x, DateOnly today) =>
        x.IssuedAt is null && x.ExpiresAt is { } e && e < today;

    /// <summary>
    /// Validácia šarže; vráti jej skladovú kartu. Výrobné číslo aj kód šarže majú najviac 60 znakov,
    /// kus s výrobným číslom má vždy množstvo 1.
    /// </summary>
    public static async Task<StockItem> ValidateAsync(AppDbContext db, StockSerialInput i)
    {
        // Errors are collected across all checks so the client gets every field problem in one
        // response; a later check writing the same key replaces the earlier message.
        var errors = new Dictionary<string, string[]>();
        // A missing item does not stop validation; the remaining checks still run so their errors
        // are reported too.
        var item = await db.StockItems.FirstOrDefaultAsync(x => x.Id == i.StockItemId);
        if (item is null)
        {
            errors["stockItemId"] = ["Skladová karta neexistuje."];
        }

        var sn = Trim(i.SerialNumber);
        var batch = Trim(i.BatchCode);
        if (sn is null && batch is null)
        {
            errors["serialNumber"] = ["Zadajte výrobné číslo alebo kód šarže."];
        }
        if (sn is not null && sn.Length > MaxCodeLength)
        {
            errors["serialNumber"] = [$"Výrobné číslo má najviac {MaxCodeLength} znakov."];
        }
        if (batch is not null && batch.Length > MaxCodeLength)
        {
            errors["batchCode"] = [$"Kód šarže má najviac {MaxCodeLength} znakov."];
        }
        // Serial and batch quantity rules are exclusive: serial with quantity 2 fails here, batch
        // with quantity 0 falls to the next branch, serial with quantity 1 passes both.
        if (sn is not null && i.Quantity != 1)
        {
            errors["quantity"] = ["Kus s výrobným číslom má množstvo 1 (pre viac kusov zadajte každé výrobné číslo zvlášť)."];
        }
        else if (i.Quantity <= 0)
        {
            errors["quantity"] = ["Množstvo šarže musí byť väčšie ako 0."];
        }
        // The note length is checked before trimming, while Apply stores the trimmed note.
        if (i.Note is { Length: > MaxNoteLength })
        {
            errors["note"] = [$"Poznámka má najviac {MaxNoteLength} znakov."];
        }

        if (errors.Count > 0)
        {
            throw ApiException.Validation(errors);
        }

        // Reaching this line means no errors were recorded, including the stockItemId one, so item
        // is non-null here.
        return item!;
    }

    /// <summary>
    /// Copies validated input onto an entity; it assumes ValidateAsync has already passed and
    /// leaves StockItemId and all movement links untouched.
    /// </summary>
    public static void Apply(StockSerial x, StockSerialInput i)
    {
        x.SerialNumber = Trim(i.SerialNumber);
        x.BatchCode = Trim(i.BatchCode);
        x.ExpiresAt = i.ExpiresAt;
        // Kus s výrobným číslom je vždy množstvo 1 (validácia to už vynútila); šarža sa zaokrúhli na 3 desatinné miesta.
        x.Quantity = x.SerialNumber is not null ? 1 : Math.Round(i.Quantity, 3);
        x.Note = Trim(i.Note);
    }

    public static IQueryable<StockSerial> Filter(AppDbContext db, HttpRequest req)
    {
        // Read-only query; every filter below is optional, and a value that fails to parse simply
        // adds no condition.
        var q = db.StockSerials.AsNoTracking();
        if (Guid.TryParse(req.Query["itemId"], out var itemId))
        {
            q = q.Where(x => x.StockItemId == itemId);
        }
        // Any state other than "onStock" or "issued" (case-insensitive) leaves both issued and
        // on-stock rows in the result.
        var state = req.Query["state"].FirstOrDefault();
        if (string.Equals(state, "onStock", StringComparison.OrdinalIgnoreCase))
        {
            q = q.Where(x => x.IssuedAt == null);
        }
        else if (string.Equals(state, "issued", StringComparison.OrdinalIgnoreCase))
        {
            q = q.Where(x => x.IssuedAt != null);
        }
        if (bool.TryParse(req.Query["expired"], out var expired) && expired)
        {
            // Uses the server's local date, matching the date ToDto passes to IsExpired.
            var today = DateOnly.FromDateTime(DateTime.Today);
            q = q.Where(x => x.IssuedAt == null && x.ExpiresAt != null && x.ExpiresAt < today);
        }
        var batch = req.Query["batch"].FirstOrDefault();
        if (batch is { Length: > 0 })
        {
            // Exact match on the batch code, unlike the substring match used by search.
            q = q.Where(x => x.BatchCode == batch);
        }
        if (Guid.TryParse(req.Query["movementId"], out var movementId))
        {
            // A movement matches rows it received as well as rows it issued.
            q = q.Where(x => x.ReceivedMovementId == movementId || x.IssuedMovementId == movementId);
        }
        if (Guid.TryParse(req.Query["documentId"], out var documentId))
        {
            q = q.Where(x => x.IssuedDocumentId == documentId);
        }
        var search = req.Query["search"].FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(search))
        {
            // The raw text is matched as a substring of serial and batch codes, while the
            // normalized key is matched against item search keys; cards stays a subquery, so the
            // whole filter runs as one database query.
            var raw = search.Trim();
            var key = SearchText.Normalize(raw);
            var cards = db.StockItems.Where(i => i.SearchKey.Contains(key)).Select(i => i.Id);
            q = q.Where(x => (x.SerialNumber != null && x.SerialNumber.Contains(raw))
                             || (x.BatchCode != null && x.BatchCode.Contains(raw))
                             || cards.Contains(x.StockItemId));
        }
        return q;
    }

    /// <summary>
    /// Id-to-value maps prepared once per page of rows so ToDto can resolve names without querying.
    /// </summary>
    public sealed record Lookups(
        IReadOnlyDictionary<Guid, StockItem> Items,
        IReadOnlyDictionary<Guid, string> Movements,
        IReadOnlyDictionary<Guid, string> Documents);

    public static async Task<Lookups> LookupsAsync(AppDbContext db, IReadOnlyCollection<StockSerial> rows)
    {
        // Each query is skipped when there are no ids, so an empty page costs no database round
        // trips.
        var itemIds = rows.Select(r => r.StockItemId).Distinct().ToList();
        var items = itemIds.Count == 0
            ? new Dictionary<Guid, StockItem>()
            : await db.StockItems.AsNoTracking().Where(i => itemIds.Contains(i.Id)).ToDictionaryAsync(i => i.Id);
        // Both the receiving and the issuing movement of each row are collected into one id set
        // for a single query.
        var movementIds = rows.SelectMany<StockSerial, Guid?>(r => [r.ReceivedMovementId, r.IssuedMovementId])
            .Where(id => id.HasValue).Select(id => id!.Value).Distinct().ToList();
        var movements = movementIds.Count == 0
            ? new Dictionary<Guid, string>()
            : await db.StockMovements.AsNoTracking().Where(m => movementIds.Contains(m.Id)).ToDictionaryAsync(m => m.Id, m => m.Number);
        var docIds = rows.Where(r => r.IssuedDocumentId.HasValue).Select(r => r.IssuedDocumentId!.Value).Distinct().ToList();
        var docs = docIds.Count == 0
            ? new Dictionary<Guid, string>()
            : await db.Documents.AsNoTracking().Where(d => docIds.Contains(d.Id)).ToDictionaryAsync(d => d.Id, d => d.Number);
        return new Lookups(items, movements, docs);
    }

    /// <summary>
    /// A missing item yields empty code and name and unit "ks"; a missing movement or document
    /// yields a null number; the on-stock flag is simply the absence of IssuedAt.
    /// </summary>
    public static StockSerialDto ToDto(StockSerial x, Lookups lk)
    {
        var it = lk.Items.GetValueOrDefault(x.StockItemId);
        return new StockSerialDto(
            x.Id, x.StockItemId, it?.Code ?? "", it?.Name ?? "", it?.Unit ?? "ks",
            x.SerialNumber, x.BatchCode, x.ExpiresAt, x.Quantity,
            x.ReceivedMovementId, x.ReceivedMovementId is { } rid ? lk.Movements.GetValueOrDefault(rid) : null, x.ReceivedAt,
            x.IssuedMovementId,   x.IssuedMovementId is { } iid ? lk.Movements.GetValueOrDefault(iid) : null,     x.IssuedAt,
            x.IssuedDocumentId,   x.IssuedDocumentId is { } did ? lk.Documents.GetValueOrDefault(did) : null,
            x.Note, !x.IssuedAt.HasValue, IsExpired(x, DateOnly.FromDateTime(DateTime.Today)));
    }

    /// <summary>Výdaj šarže pohybom; pri čiastočnom výdaji sa vydaná časť oddelí ako nová šarža, ktorú metóda vráti.</summary>
    public static StockSerial Issue(AppDbContext db, StockSerial x, decimal? quantity, Guid? movementId, Guid? documentId, DateOnly issuedAt)
    {
        // Kus s výrobným číslom je vždy celý; šarža môže ísť dávkovo (vydaná časť sa založí ako nová šarža).
        var q = x.SerialNumber is null ? Math.Round(quantity ?? x.Quantity, 3) : 1m;
        // A serial piece always issues 1 whatever quantity is passed; a batch issues the given
        // quantity or, when null, its whole quantity, rounded to 3 decimals.
        if (q <= 0)
        {
            throw ApiException.BadRequest("Vydávané množstvo musí byť väčšie ako 0.", "serial_quantity");
        }
        // Over-issue is rejected before anything changes, so the entity is untouched on failure.
        if (q > x.Quantity)
        {
            throw ApiException.BadRequest($"{Label(x)}: na sklade je {x.Quantity:0.###}, vydať nemožno {q:0.###}.", "batch_not_on_stock");
        }
        // When the whole quantity goes, the row itself becomes the issued record; for example, a
        // batch of 10 with quantity 10 is marked issued in place.
        StockSerial issued = x;
        // Example: a batch of 10 issued with quantity 4 creates a new row of 4 carrying the issue
        // data, and the original keeps 6 on stock.
        if (q < x.Quantity)
        {
            // Dávka zo šarže: vydaná časť dostane údaje o výdaji, zvyšok ostáva na sklade s pôvodnými
            // údajmi a pôvodným príjmom. Kus s výrobným číslom ide celý (split sa nerobí).
            issued = new StockSerial
            {
                CompanyId = x.CompanyId,
                StockItemId = x.StockItemId,
                SerialNumber = null,
                BatchCode = x.BatchCode, ExpiresAt = x.ExpiresAt, Quantity = q,
                ReceivedMovementId = x.ReceivedMovementId, ReceivedAt = x.ReceivedAt, Note = x.Note,
            };
            x.Quantity = Math.Round(x.Quantity - q, 3);
            // The new part is only added to the context; the caller receives it as the return
            // value.
            db.StockSerials.Add(issued);
        }
        issued.IssuedMovementId = movementId;
        issued.IssuedDocumentId = documentId;
        issued.IssuedAt = issuedAt;
        return issued;
    }

    /// <summary>Vrátenie šarže na sklad (zruší údaje o výdaji).</summary>
    public static void Return(StockSerial x)
    {
        // Clears all issue data so the row counts as on stock again; a part split off earlier is
        // not merged back and stays a separate row with the same batch code.
        x.IssuedMovementId = null;
        x.IssuedDocumentId = null;
        x.IssuedAt = null;
    }

    /// <summary>Šarže pohybu zoskupené podľa skladovej karty.</summary>
    public static async Task<Dictionary<Guid, List<StockSerialRefDto>>> OfMovementAsync(AppDbContext db, StockMovement m)
    {
        // A receipt lists the rows it created, any other movement the rows it issued, each ordered
        // by creation.
        List<StockSerial> rows = m.Type == StockMovementType.Receipt
            ? await db.StockSerials.AsNoTracking().Where(s => s.ReceivedMovementId == m.Id).OrderBy(s => s.CreatedAt).ToListAsync()
            : await db.StockSerials.AsNoTracking().Where(s => s.IssuedMovementId == m.Id).OrderBy(s => s.CreatedAt).ToListAsync();
        // Grouping by item lets the caller attach each list to the matching movement line.
        return rows.GroupBy(r => r.StockItemId)
            .ToDictionary(g => g.Key, g => g.Select(r => new StockSerialRefDto(r.Id, r.SerialNumber, r.BatchCode, r.ExpiresAt, r.Quantity)).ToList());
    }

    /// <summary>
    /// Zosúladí šarže pohybu s jeho riadkami: príjemka svoje nevydané šarže založí nanovo podľa riadkov,
    /// ostatné pohyby vrátia doterajší výdaj a vydajú šarže znova zo skladu. Korekcia sa preskakuje.
    /// </summary>
    public static async Task SyncMovementAsync(AppDbContext db, StockMovement m, StockMovementInput input, IReadOnlyDictionary<Guid, StockItem> items)
    {
        // Adjustments never create or consume serials or batches.
        if (m.Type == StockMovementType.Adjustment)
        {
            return;
        }
        // Lines without serial entries are ignored entirely.
        var linesWithSerials = input.Lines.Where(l => l.Serials is { Count: > 0 }).ToList();
        if (m.Type == StockMovementType.Receipt)
        {
            // Nevydané šarže tejto príjemky sa zmažú a založia nanovo; už vydané ostávajú.
            db.StockSerials.RemoveRange(await db.StockSerials.Where(s => s.ReceivedMovementId == m.Id && s.IssuedAt == null).ToListAsync());
            // Výrobné čísla na sklade z iných príjemok nesmú byť prijaté znova.
            var occupied = (await db.StockSerials.Where(s => s.IssuedAt == null && s.SerialNumber != null && s.ReceivedMovementId != m.Id)
                .Select(s => new { s.StockItemId, s.SerialNumber }).ToListAsync())
                .Select(s => (s.StockItemId, s.SerialNumber!)).ToHashSet();
            // Rows of this receipt are excluded from the occupied set because their removal is
            // only scheduled and the query would still return them as on stock.
            foreach (var l in linesWithSerials)
            {
                // The items map must contain every line's item, otherwise the indexer throws.
                var it = items[l.StockItemId];
                // Each line is checked before any of its rows are added.
                CheckLine(it, l);
                foreach (var s in l.Serials!)
                {
                    var serial = Trim(s.SerialNumber);
                    var batch = Trim(s.BatchCode);
                    // Add both checks and records the pair, so the same serial repeated on another
                    // line of the same item also conflicts.
                    if (serial is not null && !occupied.Add((it.Id, serial)))
                    {
                        throw ApiException.Conflict($"Výrobné číslo {serial} karty {it.Code} už je na sklade.", "serial_on_stock");
                    }
                    // New rows take the receipt's date as their receipt date.
                    db.StockSerials.Add(new StockSerial
                    {
                        CompanyId = m.CompanyId,
                        StockItemId = it.Id,
                        SerialNumber = serial,
                        BatchCode = batch,
                        ExpiresAt = s.ExpiresAt,
                        Quantity = serial is not null ? 1 : Math.Round(s.Quantity, 3),
                        ReceivedMovementId = m.Id,
                        ReceivedAt = m.Date,
                    });
                }
            }
        }
        else
        {
            // Ostatné pohyby: výrobné čísla aj šarže ťahajú množstvo zo šarží na sklade (FIFO podľa expirácie).
            var old = await db.StockSerials.Where(s => s.IssuedMovementId == m.Id).ToListAsync();
            // Old issues are returned in memory first so the same stock can be issued again by the
            // new lines.
            foreach (var s in old)
            {
                Return(s);
            }
            var itemIds = linesWithSerials.Select(l => l.StockItemId).Distinct().ToList();
            // The database still sees this movement's old rows as issued because the returns are
            // unsaved, so they are matched by IssuedMovementId instead of IssuedAt.
            var issuable = itemIds.Count == 0
                ? []
                : await db.StockSerials.Where(s => itemIds.Contains(s.StockItemId) && (s.IssuedAt == null || s.IssuedMovementId == m.Id)).ToListAsync();
            // Old rows are added in case they were not loaded by the query, and DistinctBy on Id
            // keeps each row only once.
            var candidates = issuable.Concat(old).DistinctBy(s => s.Id).ToList();
            foreach (var l in linesWithSerials)
            {
                var it = items[l.StockItemId];
                CheckLine(it, l);
                foreach (var s in l.Serials!)
                {
                    var serial = Trim(s.SerialNumber);
                    var batch = Trim(s.BatchCode);
                    if (serial is not null)
                    {
                        // A serial must match exactly on item and code among rows currently on
                        // stock, which includes the ones just returned.
                        var p = candidates.FirstOrDefault(p => p.StockItemId == it.Id && p.SerialNumber == serial && p.IssuedAt == null)
                                ?? throw ApiException.BadRequest($"Výrobné číslo {serial} karty {it.Code} nie je na sklade.", "serial_not_on_stock");
                        // A null quantity issues the serial piece whole.
                        Issue(db, p, null, m.Id, m.DocumentId, m.Date);
                        continue;
                    }
                    var qty = Math.Round(s.Quantity, 3);
                    if (qty <= 0)
                    {
                        throw ApiException.BadRequest($"Šarža {batch} karty {it.Code}: množstvo musí byť väčšie ako 0.", "serial_quantity");
                    }
                    // FIFO order: earliest expiry first, rows without expiry last, then earliest
                    // receipt, then earliest creation.
                    var parts = candidates.Where(p => p.StockItemId == it.Id && p.SerialNumber is null && p.BatchCode == batch && p.IssuedAt == null)
                        .OrderBy(p => p.ExpiresAt ?? DateOnly.MaxValue).ThenBy(p => p.ReceivedAt).ThenBy(p => p.CreatedAt).ToList();
                    // The total is checked before any part is issued, so a shortage changes
                    // nothing.
                    var available = parts.Sum(p => p.Quantity);
                    if (available < qty)
                    {
                        throw ApiException.BadRequest($"Šarža {batch} karty {it.Code}: na sklade je {available:0.###}, vydať nemožno {qty:0.###}.", "batch_not_on_stock");
                    }
                    // Example: parts of 3 (earlier expiry) and 5 with qty 4 take the whole first
                    // part in place, then split 1 off the second, which keeps 4.
                    foreach (var part in parts)
                    {
                        if (qty <= 0)
                        {
                            break;
                        }
                        var take = Math.Min(qty, part.Quantity);
                        var created = Issue(db, part, take, m.Id, m.DocumentId, m.Date);
                        // A split part is kept in the candidate list; because it already has
                        // IssuedAt set, later lookups skip it.
                        if (!ReferenceEquals(created, part))
                        {
                            candidates.Add(created);
                        }
                        // Rounding keeps the remaining quantity at 3 decimals so it can reach
                        // exactly zero.
                        qty = Math.Round(qty - take, 3);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Validates one line's serial entries before anything is written; all messages share the
    /// "serials" key, so only the last failing entry's message is reported.
    /// </summary>
    private static void CheckLine(StockItem it, StockMovementLineInput l)
    {
        var errors = new Dictionary<string, string[]>();
        // Duplicates within a line are detected case-insensitively, so "sn-1" and "SN-1" clash.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        decimal needed = 0;
        foreach (var s in l.Serials!)
        {
            var sn = Trim(s.SerialNumber);
            var batch = Trim(s.BatchCode);
            if (sn is null && batch is null)
            {
                errors["serials"] = [$"Položka {it.Code}: zadajte výrobné číslo alebo kód šarže."];
            }
            if ((sn is not null && sn.Length > MaxCodeLength) || (batch is not null && batch.Length > MaxCodeLength))
            {
                errors["serials"] = [$"Položka {it.Code}: výrobné číslo a kód šarže majú najviac {MaxCodeLength} znakov."];
            }
            if (sn is not null && !seen.Add(sn))
            {
                errors["serials"] = [$"Položka {it.Code}: výrobné číslo {sn} je zadané viackrát."];
            }
            if (sn is null && s.Quantity <= 0)
            {
                errors["serials"] = [$"Položka {it.Code}: množstvo šarže {batch} musí byť väčšie ako 0."];
            }
            // Each serial counts as 1 and each batch as its quantity toward the line total.
            needed += sn is not null ? 1 : s.Quantity;
        }
        if (errors.Count > 0)
        {
            throw ApiException.Validation(errors);
        }
        // Abs makes the comparison independent of the line's sign; with a line quantity of -5,
        // entries totaling 3 pass and 6 fail, and totals below the line quantity are allowed.
        var requested = Math.Abs(l.Quantity);
        if (needed > requested)
        {
            throw ApiException.BadRequest($"Položka {it.Code}: výrobné čísla a šarže ({needed:0.###}) presahujú množstvo položky ({requested:0.###}).", "serial_quantity_exceeds_line");
        }
    }

    /// <summary>Odpojí šarže od pohybu: nevydané šarže príjemky zmaže (vydaným zruší odkaz na príjem),
    /// šarže vydané iným pohybom vráti na sklad.</summary>
    public static async Task DetachMovementAsync(AppDbContext db, StockMovement m)
    {
        // Unissued rows of a receipt are deleted, while issued ones stay as issue history with
        // their link to the receipt cleared.
        if (m.Type == StockMovementType.Receipt)
        {
            var rows = await db.StockSerials.Where(s => s.ReceivedMovementId == m.Id).ToListAsync();
            db.StockSerials.RemoveRange(rows.Where(s => s.IssuedAt == null));
            foreach (var s in rows.Where(s => s.IssuedAt != null))
            {
                s.ReceivedMovementId = null;
            }
        }
        else
        {
            // Rows issued by any other movement go back on stock; split parts stay separate rows.
            foreach (var s in await db.StockSerials.Where(s => s.IssuedMovementId == m.Id).ToListAsync())
            {
                Return(s);
            }
        }
    }
}
