/*
 * Builds and maintains goods lists, which gather one partner's delivery notes for a period so they
 * can be billed as a single issued invoice. CollectAsync picks and checks the delivery notes and
 * returns them with their items loaded. LinesFromAsync turns those items into priced lines.
 * SaveNumberedAsync gives the list a sequence number within its year and retries when two saves
 * collide on the unique index. Manual input passes Validate for shape and ApplyAsync for
 * references and VAT rates, which then calls Recalculate to set the header totals; the other
 * members map a list to invoice input, filter, sort and convert it to DTOs.
 */
using System.Globalization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Súpiska tovaru (SŤ) – súpis dodacích listov jedného partnera za obdobie, z ktorého sa vystaví faktúra.
/// Nevytvára účtovné ani skladové pohyby.
/// </summary>
public static class GoodsLists
{
    /// <summary>
    /// Upper limit on a line description's trimmed length, checked in Validate and also shown in
    /// its error text.
    /// </summary>
    public const int MaxDescriptionLength = 500;
    /// <summary>
    /// Upper limit on the number of lines Validate accepts in one input; a longer input still has
    /// each of its lines checked, so all errors come back in one response.
    /// </summary>
    public const int MaxLines = 1000;
    /// <summary>Unikátny index (firma, rok, poradové číslo).</summary>
    public const string IndexName = "IX_GoodsLists_CompanyId_Year_Sequence";

    /// <summary>
    /// Takes the date from the server's local clock, not from UTC.
    /// </summary>
    public static DateOnly Today() => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>
    /// The sequence is padded to four digits, so sequence 7 becomes "0007" after the year and the
    /// slash, while 12345 stays "12345". The fixed width makes numbers within one year sort as
    /// strings in sequence order, which InOpenListsAsync depends on.
    /// </summary>
    public static string FormatNumber(int year, int sequence)
        => $"{year.ToString(CultureInfo.InvariantCulture)}/{sequence.ToString("0000", CultureInfo.InvariantCulture)}";

    /// <summary>
    /// Ďalšie poradové číslo v danom roku. Pri súbežnom vytvorení dvoch súpisiek môže vzniknúť kolízia
    /// na unikátnom indexe; rieši ju <see cref="SaveNumberedAsync"/> (nové čítanie + backoff).
    /// </summary>
    public static async Task<int> NextSequenceAsync(AppDbContext db, int year)
    {
        // Takes the highest sequence among all goods lists of the year. The nullable cast makes an
        // empty year give null instead of failing, so the first list of a year gets sequence 1.
        var max = await db.GoodsLists.Where(x => x.Year == year).Select(x => (int?)x.Sequence).MaxAsync();
        return (max ?? 0) + 1;
    }

    /// <summary>Je chyba uloženia kolíziou na unikátnom indexe poradového čísla?</summary>
    public static bool IsSequenceConflict(DbUpdateException ex)
    {
        // Walks the exception and each of its inner exceptions, because the database error text is
        // often on an inner exception rather than on the DbUpdateException itself.
        for (Exception? e = ex; e is not null; e = e.InnerException)
        {
            var message = e.Message;
            // Matches either a message that names the unique index or a "UNIQUE constraint failed"
            // message that mentions GoodsLists.Sequence. Any other save failure returns false, so
            // it is not retried.
            if (message.Contains(IndexName, StringComparison.Ordinal)) return true;
            if (message.Contains("UNIQUE constraint failed", StringComparison.Ordinal)
                && message.Contains("GoodsLists.Sequence", StringComparison.Ordinal)) return true;
        }
        return false;
    }

    /// <summary>Pridelí číslo a uloží; pri kolízii čísla skúsi znova s novým poradovým číslom.</summary>
    public static async Task SaveNumberedAsync(AppDbContext db, GoodsList x, int year)
    {
        // attempt counts the failed saves so far. The loop ends only by a successful save or by an
        // exception.
        for (var attempt = 0; ; attempt++)
        {
            x.Year = year;
            // The sequence is read again on every pass, so after a collision the next try picks up
            // the number that the competing save has just stored.
            x.Sequence = await NextSequenceAsync(db, year);
            x.Number = FormatNumber(year, x.Sequence);
            try
            {
                // Any entities already added or changed in the same context are saved together
                // with the goods list.
                await db.SaveChangesAsync();
                return;
            }
            catch (DbUpdateException ex) when (attempt < SequenceRetry.Attempts && IsSequenceConflict(ex))
            {
                // The filter lets a conflict be retried only while attempt is below
                // SequenceRetry.Attempts; with Attempts = N there are at most N + 1 saves before
                // the last conflict propagates. Any other DbUpdateException propagates at once.
                await SequenceRetry.BackoffAsync(attempt + 1, default);
            }
        }
    }

    public static void EnsureOpen(GoodsList x)
    {
        // Only the Invoiced status blocks changes. The invoice number is added to the message when
        // it is known, and the code goods_list_invoiced lets a client recognise the case.
        if (x.Status == GoodsListStatus.Invoiced)
            throw ApiException.Conflict(
                $"Súpiska {x.Number} je vyfakturovaná{(x.InvoiceNumber == null ? "" : " faktúrou " + x.InvoiceNumber)} – nedá sa meniť ani zmazať.",
                "goods_list_invoiced");
    }

    // --- validácia -------------------------------------------------------------------------------

    public static void Validate(GoodsListInput i)
    {
        // Collects every error, keyed by field path, and throws once at the end, so a client sees
        // all problems together. Only shape is checked here; whether the partner, cards, notes or
        // VAT codes exist is checked in ApplyAsync.
        var errors = new Dictionary<string, string[]>();
        // default catches a missing date, and the year range rejects obviously mistyped years.
        if (i.Date == default || i.Date.Year < 1990 || i.Date.Year > 2100)
            errors["date"] = ["Dátum súpisky je povinný (rok 1990 – 2100)."];
        if (i.PartnerId == Guid.Empty) errors["partnerId"] = ["Vyberte partnera (odberateľa)."];
        // The period order is checked only when both ends are given; an open-ended period is
        // allowed.
        if (i.PeriodFrom is { } from && i.PeriodTo is { } to && to < from)
            errors["periodTo"] = ["Koniec obdobia nemôže byť pred jeho začiatkom."];
        // Lengths are measured after trimming, matching Clean, which stores the trimmed value. A
        // null field counts as length 0.
        if ((i.Transport?.Trim().Length ?? 0) > 100) errors["transport"] = ["Spôsob dopravy má najviac 100 znakov."];
        if ((i.Note?.Trim().Length ?? 0) > 2000) errors["note"] = ["Poznámka má najviac 2000 znakov."];

        // A null Lines collection is treated as an empty list, so a list with no lines passes
        // validation.
        var lines = i.Lines ?? [];
        if (lines.Count > MaxLines) errors["lines"] = [$"Súpiska má najviac {MaxLines} riadkov."];
        // Error keys use the zero-based input index, for example "lines[2].quantity" for the third
        // line, while the stored LineNo is index + 1.
        for (var index = 0; index < lines.Count; index++)
        {
            var l = lines[index];
            // A whitespace-only description is reported as missing; the length check applies only
            // to a description that has text.
            if (string.IsNullOrWhiteSpace(l.Description))
                errors[$"lines[{index}].description"] = ["Popis riadku je povinný."];
            else if (l.Description.Trim().Length > MaxDescriptionLength)
                errors[$"lines[{index}].description"] = [$"Popis má najviac {MaxDescriptionLength} znakov."];
            // Quantity must be strictly above zero, while a unit price of exactly zero is allowed.
            if (l.Quantity <= 0) errors[$"lines[{index}].quantity"] = ["Množstvo musí byť kladné."];
            if (l.UnitPrice < 0) errors[$"lines[{index}].unitPrice"] = ["Cena za MJ nemôže byť záporná."];
            // Only presence is checked here; ApplyAsync decides whether the code is known and
            // valid on the list date.
            if (string.IsNullOrWhiteSpace(l.VatRateCode))
                errors[$"lines[{index}].vatRateCode"] = ["Zadajte sadzbu DPH."];
            if ((l.Unit?.Trim().Length ?? 0) > 20) errors[$"lines[{index}].unit"] = ["MJ má najviac 20 znakov."];
        }
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>Textové polia sa trimujú; odoslané len z bielych znakov = vypustené.</summary>
    public static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Zapíše vstup do súpisky (hlavička + nové riadky) a prepočíta sumy. Odkazy na partnera, skladové karty,
    /// služby a dodacie listy sa overia.
    /// </summary>
    public static async Task ApplyAsync(AppDbContext db, GoodsList x, GoodsListInput i)
    {
        // Checks every reference and VAT code first and writes to the goods list only when nothing
        // failed, so a rejected input leaves the entity unchanged.
        var errors = new Dictionary<string, string[]>();
        var partner = await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == i.PartnerId);
        if (partner is null) errors["partnerId"] = ["Partner neexistuje."];

        var lines = i.Lines ?? [];

        // Each kind of referenced ID is de-duplicated and checked with one query. When no line
        // uses that kind, the query is skipped and an empty set is used.
        var stockIds = lines.Where(l => l.StockItemId.HasValue).Select(l => l.StockItemId!.Value).Distinct().ToList();
        var stockCards = stockIds.Count == 0
            ? new HashSet<Guid>()
            : await db.StockItems.AsNoTracking().Where(s => stockIds.Contains(s.Id)).Select(s => s.Id).ToHashSetAsync();
        var serviceIds = lines.Where(l => l.ServiceId.HasValue).Select(l => l.ServiceId!.Value).Distinct().ToList();
        var services = serviceIds.Count == 0
            ? new HashSet<Guid>()
            : await db.ServiceItems.AsNoTracking().Where(s => serviceIds.Contains(s.Id)).Select(s => s.Id).ToHashSetAsync();
        var noteIds = lines.Where(l => l.DeliveryNoteId.HasValue).Select(l => l.DeliveryNoteId!.Value).Distinct().ToList();
        // Delivery notes are loaded whole, not only their IDs, because their type, partner and
        // number are needed below.
        var notes = noteIds.Count == 0
            ? new Dictionary<Guid, Document>()
            : await db.Documents.AsNoTracking().Where(d => noteIds.Contains(d.Id)).ToDictionaryAsync(d => d.Id);

        var allRates = await VatRates.AllAsync(db);
        // Narrows all VAT rates to those valid on the list date; the full list is kept to tell an
        // unknown code apart from one that is not valid on that date.
        var rates = VatRates.At(allRates, i.Date);

        var built = new List<GoodsListLine>();
        for (var index = 0; index < lines.Count; index++)
        {
            var l = lines[index];
            if (l.StockItemId is { } sid && !stockCards.Contains(sid))
                errors[$"lines[{index}].stockItemId"] = ["Skladová karta neexistuje."];
            if (l.ServiceId is { } svc && !services.Contains(svc))
                errors[$"lines[{index}].serviceId"] = ["Služba neexistuje."];

            Document? note = null;
            if (l.DeliveryNoteId is { } nid)
            {
                // A missing document and a document that is not a delivery note get the same
                // message. A delivery note of another partner is rejected with its number named.
                if (!notes.TryGetValue(nid, out note) || note.Type != DocumentType.DeliveryNote)
                    errors[$"lines[{index}].deliveryNoteId"] = ["Dodací list neexistuje."];
                else if (note.PartnerId != i.PartnerId)
                    errors[$"lines[{index}].deliveryNoteId"] = [$"Dodací list {note.Number} patrí inému partnerovi."];
            }

            // A line whose VAT code does not resolve is not built. Because any error throws below,
            // built always ends up holding every input line, numbered 1 to n in input order.
            if (!rates.TryGetValue(l.VatRateCode, out var rate))
                errors[$"lines[{index}].vatRateCode"] = [allRates.Any(r => r.Code == l.VatRateCode)
                    ? $"Sadzba DPH '{l.VatRateCode}' neplatí k dátumu súpisky."
                    : $"Neznáma sadzba DPH '{l.VatRateCode}'."];
            else
                built.Add(Line(index + 1, l.Description, l.Unit, l.Quantity, l.UnitPrice, l.VatRateCode, rate.Rate,
                    l.StockItemId, l.ServiceId, note?.Id, note?.Number));
        }
        if (errors.Count > 0) throw ApiException.Validation(errors);

        x.Date = i.Date;
        // partner cannot be null here, because a missing partner added an error and the throw
        // above has already happened.
        x.PartnerId = partner!.Id;
        x.PartnerName = partner.Name;
        x.PeriodFrom = i.PeriodFrom;
        x.PeriodTo = i.PeriodTo;
        x.Transport = Clean(i.Transport);
        x.Note = Clean(i.Note);
        // The new line list replaces the old collection. Each line is linked to the list and
        // marked Added, so EF Core saves it as a new row.
        x.Lines = built;
        foreach (var line in built)
        {
            line.GoodsListId = x.Id;
            db.Entry(line).State = EntityState.Added;
        }
        // Header totals are recomputed from the fresh lines.
        Recalculate(x);
    }

    /// <summary>
    /// Vytvorí riadok súpisky a spočíta jeho sumy (základ, DPH, spolu).
    /// </summary>
    public static GoodsListLine Line(int lineNo, string description, string unit, decimal quantity, decimal unitPrice,
        string vatRateCode, decimal rate, Guid? stockItemId = null, Guid? serviceId = null,
        Guid? deliveryNoteId = null, string? deliveryNoteNumber = null)
    {
        // Net comes from quantity × unit price and VAT from net × rate / 100, each passed through
        // Money.R2; gross is their plain sum. For quantity 3, unit price 2.50 and rate 20,
        // Money.R2 gets 7.50 for net and 1.5 for VAT. A blank unit defaults to "ks".
        var net = Money.R2(quantity * unitPrice);
        var vat = Money.R2(net * rate / 100m);
        return new GoodsListLine
        {
            LineNo = lineNo,
            Description = description.Trim(),
            Unit = string.IsNullOrWhiteSpace(unit) ? "ks" : unit.Trim(),
            Quantity = quantity,
            UnitPrice = unitPrice,
            VatRateCode = vatRateCode.Trim(),
            VatRate = rate,
            Net = net,
            Vat = vat,
            Gross = net + vat,
            StockItemId = stockItemId,
            ServiceId = serviceId,
            DeliveryNoteId = deliveryNoteId,
            DeliveryNoteNumber = deliveryNoteNumber,
        };
    }

    /// <summary>Prepočíta hlavičkové sumy z riadkov.</summary>
    public static void Recalculate(GoodsList x)
    {
        // Each header total is the sum of the stored line amounts, so the header VAT is the sum of
        // per-line VAT, not VAT recomputed from the total net.
        x.TotalNet = Money.R2(x.Lines.Sum(l => l.Net));
        x.TotalVat = Money.R2(x.Lines.Sum(l => l.Vat));
        x.TotalGross = Money.R2(x.Lines.Sum(l => l.Gross));
    }

    // --- kandidáti na súpisku --------------------------------------------------------------------

    /// <summary>
    /// Nestornované a nevyfakturované dodacie listy partnera
    /// (<see cref="Document.ConvertedToId"/>); pri každom číslo otvorenej súpisky, ktorá ho už obsahuje.
    /// </summary>
    public static async Task<List<DeliveryNoteCandidateDto>> CandidatesAsync(AppDbContext db, Guid partnerId,
        DateOnly? from, DateOnly? to)
    {
        // The same filter as the period mode of CollectAsync: delivery notes of the partner that
        // are not cancelled and have no ConvertedToId.
        var q = db.Documents.AsNoTracking().Include(d => d.Items)
            .Where(d => d.Type == DocumentType.DeliveryNote && d.PartnerId == partnerId
                        && d.Status != DocumentStatus.Cancelled && d.ConvertedToId == null);
        // Both period bounds are inclusive, and either one may be left out.
        if (from is { } f) q = q.Where(d => d.IssueDate >= f);
        if (to is { } t) q = q.Where(d => d.IssueDate <= t);

        var notes = await q.OrderBy(d => d.IssueDate).ThenBy(d => d.Number)
            .ToListAsync();
        // Unlike CollectAsync, notes that are already in an open goods list are kept here; the
        // list number is attached so a client can show it.
        var inLists = await InOpenListsAsync(db, notes.Select(d => d.Id).ToList(), exclude: null);

        // GetValueOrDefault gives null for a note that is in no open list.
        return notes.Select(d => new DeliveryNoteCandidateDto(d.Id, d.Number, d.IssueDate, d.DeliveryDate,
            d.Status, d.OrderNumber, d.TotalNet, d.TotalVat, d.TotalGross, d.Items.Count,
            inLists.GetValueOrDefault(d.Id))).ToList();
    }

    /// <summary>dodací list id → číslo otvorenej súpisky, ktorá ho obsahuje.</summary>
    private static async Task<Dictionary<Guid, string>> InOpenListsAsync(AppDbContext db, List<Guid> noteIds, Guid? exclude)
    {
        // An empty ID list returns an empty map without a database call.
        if (noteIds.Count == 0) return [];
        // Joins lines that point to the given notes with open goods lists only, so notes in
        // invoiced lists do not count. exclude leaves out one list, so a list being edited does
        // not block its own notes.
        var lines = await db.GoodsListLines.AsNoTracking()
            .Where(l => l.DeliveryNoteId != null && noteIds.Contains(l.DeliveryNoteId.Value))
            .Join(db.GoodsLists.AsNoTracking().Where(g => g.Status == GoodsListStatus.Open && (exclude == null || g.Id != exclude)),
                l => l.GoodsListId, g => g.Id,
                (l, g) => new { NoteId = l.DeliveryNoteId!.Value, g.Number })
            .ToListAsync();
        // Dodací list môže byť vo viacerých súpiskach – vezmi najnižšie číslo.
        return lines.GroupBy(r => r.NoteId).ToDictionary(grp => grp.Key, grp => grp.OrderBy(r => r.Number).First().Number);
    }

    /// <summary>
    /// Načíta dodacie listy partnera podľa výberu a odmietne tie, čo sa nedajú zahrnúť (cudzí partner,
    /// storno, vyfakturovaný). Možnosť 1 = bez <paramref name="ids"/> (celé obdobie), možnosť 2 = s nimi.
    /// </summary>
    public static async Task<List<Document>> CollectAsync(AppDbContext db, Guid partnerId, DateOnly? from,
        DateOnly? to, List<Guid>? ids, Guid? exclude = null)
    {
        // The period order is checked first, in both modes.
        if (from is { } f && to is { } t && t < f)
            throw ApiException.Validation(new Dictionary<string, string[]> { ["to"] = ["Koniec obdobia nemôže byť pred jeho začiatkom."] });

        List<Document> notes;
        // Explicit selection mode. Here from and to are only checked for order and are not used to
        // filter the chosen notes.
        if (ids != null && ids.Count > 0)
        {
            // Duplicates are removed while the first occurrence order is kept. The documents are
            // loaded with tracking and with their items.
            var wanted = ids.Distinct().ToList();
            notes = await db.Documents.Include(d => d.Items).Where(d => wanted.Contains(d.Id)).ToListAsync();
            // IDs are checked in selection order, and the first failing note throws; not-found,
            // wrong type and wrong partner are bad requests, while cancelled and already invoiced
            // are conflicts.
            foreach (var id in wanted)
            {
                var n = notes.FirstOrDefault(n => n.Id == id)
                        ?? throw ApiException.BadRequest("Dodací list neexistuje.", "delivery_note_not_found");
                if (n.Type != DocumentType.DeliveryNote)
                    throw ApiException.BadRequest($"Doklad {n.Number} nie je dodací list.", "not_delivery_note");
                if (n.PartnerId != partnerId)
                    throw ApiException.BadRequest($"Dodací list {n.Number} patrí inému partnerovi.", "delivery_note_other_partner");
                if (n.Status == DocumentStatus.Cancelled)
                    throw ApiException.Conflict($"Dodací list {n.Number} je stornovaný.", "delivery_note_cancelled");
                if (n.ConvertedToId != null)
                    throw ApiException.Conflict($"Dodací list {n.Number} je už vyfakturovaný ({n.ConvertedToNumber}).", "delivery_note_invoiced");
            }
            // Zachovaj výber používateľa v poradí pridávania – nie id-order.
            notes = wanted.Select(id => notes.First(n => n.Id == id)).ToList();
        }
        else
        {
            // Period mode takes every eligible delivery note of the partner, oldest issue date
            // first and then by number.
            var qq = db.Documents.Include(d => d.Items)
                .Where(d => d.Type == DocumentType.DeliveryNote && d.PartnerId == partnerId
                            && d.Status != DocumentStatus.Cancelled && d.ConvertedToId == null);
            if (from is { } f2) qq = qq.Where(d => d.IssueDate >= f2);
            if (to is { } t2) qq = qq.Where(d => d.IssueDate <= t2);
            notes = await qq.OrderBy(d => d.IssueDate).ThenBy(d => d.Number).ToListAsync();
        }

        var inLists = await InOpenListsAsync(db, notes.Select(d => d.Id).ToList(), exclude);
        // In selection mode a note that is already in another open list rejects the whole request;
        // in period mode such notes are silently dropped instead.
        if (ids != null && ids.Count > 0)
        {
            var inList = notes.FirstOrDefault(d => inLists.ContainsKey(d.Id));
            if (inList != null)
                throw ApiException.Conflict($"Dodací list {inList.Number} je už v otvorenej súpiske {inLists[inList.Id]}.", "delivery_note_in_goods_list");
        }
        else
        {
            notes = notes.Where(d => !inLists.ContainsKey(d.Id)).ToList();
        }

        // Only period mode can reach this, because in selection mode every chosen ID was found and
        // none was removed.
        if (notes.Count == 0)
            throw ApiException.BadRequest("Partner nemá v období žiadny nevyfakturovaný dodací list.", "no_delivery_notes");

        return notes;
    }

    /// <summary>Dodacie listy → riadky súpisky (1. riadok dostane <paramref name="startLineNo"/>).</summary>
    public static async Task<List<GoodsListLine>> LinesFromAsync(AppDbContext db, List<Document> notes, DateOnly date, int startLineNo = 1)
    {
        // Lines are numbered on from startLineNo across all notes, in the order the notes are
        // given and by LineNo within each note.
        var allRates = await VatRates.AllAsync(db);
        var rates = VatRates.At(allRates, date);
        var lines = new List<GoodsListLine>();
        var no = startLineNo;
        foreach (var d in notes)
            foreach (var it in d.Items.OrderBy(i => i.LineNo))
            {
                // The item's VAT code is recoded for the goods list date, and its rate is resolved
                // from the rates valid on that date, with ResolveOrLatest as the fallback.
                var code = VatRates.Recode(allRates, it.VatRateCode, date);
                var rate = VatRates.ResolveOrLatest(rates, allRates, code, date).Rate;
                // DL ukladá cenu bez zľavy + zľava v %, SŤ potrebuje cenu po zľave.
                var price = it.DiscountPercent == 0 ? it.UnitPrice : Math.Round(it.UnitPrice * (1 - it.DiscountPercent / 100m), 4, MidpointRounding.AwayFromZero);
                // The line gets the price after discount and no separate discount. Only the stock
                // item link is carried over, and the note's ID and number are kept for tracing.
                lines.Add(Line(no++, it.Description, it.Unit, it.Quantity, price, code, rate,
                    it.StockItemId, deliveryNoteId: d.Id, deliveryNoteNumber: d.Number));
            }
        return lines;
    }

    // --- fakturácie ------------------------------------------------------------------------------

    /// <summary>
    /// Súpiska → vstup pre vystavenie faktúry za obdobie.
    /// </summary>
    public static DocumentInput InvoiceInput(GoodsList x, IReadOnlyList<VatRate> allRates, DateOnly issueDate, DateOnly? dueDate)
    {
        // The period phrase appears only when at least one bound is set; a missing bound is
        // printed as "…" by Date.
        var period = x.PeriodFrom is null && x.PeriodTo is null ? "" : $" za obdobie {Date(x.PeriodFrom)} – {Date(x.PeriodTo)}";
        // The distinct delivery note numbers keep the order of first appearance in Lines and are
        // joined with commas into one text; with none, null is passed.
        var notes = x.Lines.Where(l => l.DeliveryNoteNumber != null).Select(l => l.DeliveryNoteNumber!).Distinct().ToList();
        // Items follow LineNo order. Each VAT code is recoded for the invoice issue date, which
        // can differ from the goods list date. Unit prices are already after any delivery note
        // discount.
        var items = x.Lines.OrderBy(l => l.LineNo).Select(l => new DocumentItemDto(null,
            l.LineNo, l.Description, l.Quantity, l.Unit, l.UnitPrice,
            VatRates.Recode(allRates, l.VatRateCode, issueDate), 0m, null, null, null, null,
            l.StockItemId, null, null, null)).ToList();
        // The invoice uses EUR with exchange rate 1, bank transfer and an intro text naming the
        // goods list number and period. The period end, or the goods list's own Date when it has
        // no end, is passed after the issue dates.
        return new DocumentInput(
            DocumentType.IssuedInvoice, null, x.PartnerId,
            issueDate, dueDate, issueDate, x.PeriodTo ?? x.Date,
            "EUR", 1m,
            null, null, null, null,
            x.Note,
            $"Fakturujeme Vám dodaný tovar a služby podľa súpisky tovaru č. {x.Number}{period}.",
            null, PaymentMethod.Transfer,
            items,
            notes.Count == 0 ? null : string.Join(", ", notes),
            null, x.Transport,
            false, null, null, null, null, null,
            false, false, null, null,
            false, null, null, null, null, null, null, null, null, false);
    }

    // --- CRUD reads ------------------------------------------------------------------------------

    /// <summary>Načíta súpisku s riadkami; neexistujúca dostane 404.</summary>
    public static async Task<GoodsList> LoadAsync(AppDbContext db, Guid id, bool tracked = true)
        => await (tracked ? db.GoodsLists : db.GoodsLists.AsNoTracking())
               .Include(x => x.Lines)
               .FirstOrDefaultAsync(x => x.Id == id)
           ?? throw ApiException.NotFound("Súpiska tovaru", null);

    /// <summary>
    /// Each query parameter is optional, and a value that does not parse is ignored rather than
    /// rejected.
    /// </summary>
    public static IQueryable<GoodsList> Filter(IQueryable<GoodsList> query, HttpRequest req)
    {
        if (int.TryParse(req.Query["year"], out var year))
            query = query.Where(x => x.Year == year);
        // Status matches the enum name without regard to case.
        if (Enum.TryParse<GoodsListStatus>(req.Query["status"], ignoreCase: true, out var status))
            query = query.Where(x => x.Status == status);
        if (Guid.TryParse(req.Query["partnerId"], out var partnerId))
            query = query.Where(x => x.PartnerId == partnerId);
        // The from and to bounds on the goods list date are inclusive.
        if (DateOnly.TryParse(req.Query["from"], out var from)) query = query.Where(x => x.Date >= from);
        if (DateOnly.TryParse(req.Query["to"], out var to)) query = query.Where(x => x.Date <= to);

        var search = req.Query["search"].FirstOrDefault()?.Trim();
        // Whitespace-only search text is dropped by the trim. Otherwise a list matches when the
        // text appears in its number, partner name, invoice number, note, or any line's
        // description or delivery note number.
        if (!string.IsNullOrEmpty(search))
        {
            var s = search;
            // Contains is translated to SQL, so case sensitivity follows the database.
            query = query.Where(x => x.Number.Contains(s) || x.PartnerName.Contains(s)
                                     || (x.InvoiceNumber != null && x.InvoiceNumber.Contains(s))
                                     || (x.Note != null && x.Note.Contains(s))
                                     || x.Lines.Any(l => l.Description.Contains(s) || (l.DeliveryNoteNumber != null && l.DeliveryNoteNumber.Contains(s))));
        }
        return query;
    }

    /// <summary>Sort key – preddefinovaný zoznam. Predvolené: rok + poradové číslo.</summary>
    public static IOrderedQueryable<GoodsList> Sort(IQueryable<GoodsList> query, string sort, bool desc)
        => sort switch
        {
            "date" => desc ? query.OrderByDescending(x => x.Date).ThenByDescending(x => x.Sequence)
                           : query.OrderBy(x => x.Date).ThenBy(x => x.Sequence),
            "partnerName" => desc ? query.OrderByDescending(x => x.PartnerName).ThenByDescending(x => x.Sequence)
                                  : query.OrderBy(x => x.PartnerName).ThenBy(x => x.Sequence),
            "status" => desc ? query.OrderByDescending(x => x.Status).ThenByDescending(x => x.Sequence)
                             : query.OrderBy(x => x.Status).ThenBy(x => x.Sequence),
            "totalGross" => desc ? query.OrderByDescending(x => x.TotalGross).ThenByDescending(x => x.Sequence)
                                 : query.OrderBy(x => x.TotalGross).ThenBy(x => x.Sequence),
            "totalNet" => desc ? query.OrderByDescending(x => x.TotalNet).ThenByDescending(x => x.Sequence)
                               : query.OrderBy(x => x.TotalNet).ThenBy(x => x.Sequence),
            "number" => desc ? query.OrderByDescending(x => x.Year).ThenByDescending(x => x.Sequence)
                             : query.OrderBy(x => x.Year).ThenBy(x => x.Sequence),
            _ => query.OrderByDescending(x => x.Year).ThenByDescending(x => x.Sequence),
        };

    /// <summary>
    /// With includeLines false, both the lines and the VAT summary are empty. lineCount lets a
    /// caller give the count when Lines was not loaded; otherwise Lines.Count is used.
    /// </summary>
    public static GoodsListDto ToDto(GoodsList x, bool includeLines = true, int? lineCount = null)
    {
        // Lines are sorted by LineNo so the DTO order does not depend on load order.
        var lines = includeLines ? x.Lines.OrderBy(l => l.LineNo).ToList() : [];
        return new GoodsListDto(x.Id, x.Year, x.Sequence, x.Number, x.Date, x.PartnerId, x.PartnerName,
            x.PeriodFrom, x.PeriodTo, x.Transport, x.Note,
            x.Status, x.InvoiceId, x.InvoiceNumber,
            x.TotalNet, x.TotalVat, x.TotalGross, lineCount ?? x.Lines.Count, x.CreatedAt, x.UpdatedAt,
            lines.Select(l => new GoodsListLineDto(l.Id, l.LineNo, l.DeliveryNoteId, l.DeliveryNoteNumber,
                l.StockItemId, l.ServiceId,
                l.Description, l.Unit, l.Quantity, l.UnitPrice, l.VatRateCode, l.VatRate, l.Net, l.Vat, l.Gross)).ToList(),
            includeLines ? VatSummary(x.Lines) : []);
    }

    /// <summary>Rozpad DPH podľa sadzby.</summary>
    public static List<VatLineDto> VatSummary(IEnumerable<GoodsListLine> lines)
        => lines.GroupBy(l => new { l.VatRateCode, l.VatRate }).OrderByDescending(grp => grp.Key.VatRate)
            .Select(grp => new VatLineDto(grp.Key.VatRateCode, grp.Key.VatRate,
                Money.R2(grp.Sum(l => l.Net)), Money.R2(grp.Sum(l => l.Vat)), Money.R2(grp.Sum(l => l.Gross)))).ToList();

    /// <summary>
    /// Day, month and year are printed without zero padding, so day 5 of month 3 gives "5. 3. "
    /// followed by the year; a null date gives "…".
    /// </summary>
    public static string Date(DateOnly? d) => d is { } v ? $"{v.Day}. {v.Month}. {v.Year}" : "…";

    /// <summary>
    /// Display labels for each goods list status, looked up by the status value.
    /// </summary>
    public static readonly IReadOnlyDictionary<GoodsListStatus, string> StatusLabels = new Dictionary<GoodsListStatus, string>
    {
        [GoodsListStatus.Open] = "Otvorená",
        [GoodsListStatus.Invoiced] = "Vyfakturovaná",
    };
}
