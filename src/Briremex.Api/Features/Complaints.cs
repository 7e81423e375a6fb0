/*
 * Manages complaints: it checks input, writes it onto a complaint entity, numbers new complaints
 * per year and turns the entity into the list and detail output. Validate checks the shape of the
 * input. ApplyAsync then loads the partner, source document and stock card and copies their values
 * onto the entity. ApplyAsync ends in ApplyStatus, so the status, resolution and resolved date
 * always agree. SaveNumberedAsync gives a new complaint a per-year sequence and saves it, retrying
 * with a fresh sequence when another save took the same number first. Filter and Sort build list
 * queries from request values, and ToDto works out whether a complaint is overdue and how many
 * days remain.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Reklamácia tovaru/služby — číslo, stavy, lehota a prepojenia na partnera, doklad, tovar a dobropis.</summary>
public static class Complaints
{
    /// <summary>Štandardná lehota na vybavenie — 30 dní od prijatia.</summary>
    public const int DeadlineDays = 30;

    /// <summary>Maximálna dĺžka predmetu reklamácie.</summary>
    public const int MaxItemLength = 200;

    /// <summary>Maximálna dĺžka dôvodu reklamácie.</summary>
    public const int MaxReasonLength = 2000;

    /// <summary>Maximálna dĺžka poznámky.</summary>
    public const int MaxNoteLength = 2000;

    /// <summary>Názov unikátneho indexu poradového čísla reklamácie v roku — aj na ňom ide pretekom do DbUpdateException.</summary>
    public const string IndexName = "IX_Complaints_CompanyId_Year_Sequence";

    /// <summary>Názov unikátneho indexu celého čísla reklamácie.</summary>
    public const string NumberIndexName = "IX_Complaints_CompanyId_Number";

    /// <summary>Pokusy o ďalšie voľné číslo reklamácie roka, ak ho medzitým použil iný používateľ.</summary>
    public const int NumberAttempts = 10;

    /// <summary>
    /// Uses the server's local clock, so "today" changes at local midnight.
    /// </summary>
    public static DateOnly Today() => DateOnly.FromDateTime(DateTime.Today);

    /// <summary>Lehota na vybavenie: prijatie + 30 dní.</summary>
    public static DateOnly Deadline(DateOnly receivedAt) => receivedAt.AddDays(DeadlineDays);

    /// <summary>Reklamácia je otvorená, kým nezískala konečný stav (vybavená alebo zamietnutá).</summary>
    public static bool IsOpen(ComplaintStatus s) => s is not (ComplaintStatus.Resolved or ComplaintStatus.Rejected);

    /// <summary>
    /// The comparison is strict: a complaint whose deadline is today is not yet overdue, and a
    /// closed complaint is never overdue.
    /// </summary>
    public static bool IsOverdue(Complaint x, DateOnly today) => IsOpen(x.Status) && x.DeadlineAt < today;

    /// <summary>Názov súboru reklamácie PDF (okrem písmen, číslic, pomlčky a podčiarkovníka nahradené pomlčkami).</summary>
    public static string FileSafe(string number)
        => string.Concat(number.Select(ch => char.IsAsciiLetterOrDigit(ch) || ch == '-' || ch == '_' ? ch : '-'));

    /// <summary>Vstupná validácia reklamácie: partner + dátum povinné, stav obmedzený na stavový automat, vybavená reklamácia vyžaduje spôsob vybavenia, dátumy nesmú ísť pred prijatím.</summary>
    public static void Validate(ComplaintInput i)
    {
        // Collects every failure by field name so one response can report them all; a later rule
        // for the same key replaces an earlier message.
        var errors = new Dictionary<string, string[]>();
        // The default date must be caught here, because the date checks further down are skipped
        // when ReceivedAt is unset.
        if (i.ReceivedAt == default || i.ReceivedAt.Year < 1990 || i.ReceivedAt.Year > 2100)
            errors["receivedAt"] = ["Dátum prijatia je povinný (rok 1990 – 2100)."];
        if (i.PartnerId is null)
            errors["partnerId"] = ["Partner (odberateľ) je povinný."];
        if (!Enum.IsDefined(i.Status))
            errors["status"] = ["Stav musí byť Received, InProgress, Accepted, Rejected alebo Resolved."];
        if (i.Resolution is { } r && !Enum.IsDefined(r))
            errors["resolution"] = ["Spôsob vybavenia musí byť Repair, Replacement, Refund, Discount alebo Rejection."];
        // Either free text or a stock card is enough; ApplyAsync relies on this rule when it uses
        // the stock card name in place of a blank description.
        if (string.IsNullOrWhiteSpace(i.ItemDescription) && i.StockItemId is null)
            errors["itemDescription"] = ["Reklamovaný tovar alebo služba je povinná (text alebo skladová karta)."];
        else if ((i.ItemDescription?.Trim().Length ?? 0) > MaxItemLength)
            errors["itemDescription"] = ["Predmet reklamácie má najviac " + MaxItemLength + " znakov."];
        // The upper bound of one million is also rejected, even though the message only mentions
        // the lower bound.
        if (i.Quantity <= 0 || i.Quantity > 1_000_000)
            errors["quantity"] = ["Množstvo musí byť väčšie ako 0."];
        if (string.IsNullOrWhiteSpace(i.Reason))
            errors["reason"] = ["Dôvod reklamácie je povinný."];
        else if (i.Reason.Trim().Length > MaxReasonLength)
            errors["reason"] = ["Dôvod má najviac " + MaxReasonLength + " znakov."];
        if ((i.Note?.Trim().Length ?? 0) > MaxNoteLength)
            errors["note"] = ["Poznámka má najviac " + MaxNoteLength + " znakov."];
        // Without a received date there is nothing to compare against, so the deadline and
        // resolved date are checked only when it is present.
        if (i.ReceivedAt != default)
        {
            if (i.DeadlineAt is { } dl && dl < i.ReceivedAt)
                errors["deadlineAt"] = ["Lehota na vybavenie nemôže byť pred dátumom prijatia."];
            if (i.ResolvedAt is { } rs && rs < i.ReceivedAt)
                errors["resolvedAt"] = ["Dátum vybavenia nemôže byť pred dátumom prijatia."];
        }
        // A resolved complaint needs a real way of settling it; Rejection belongs to the Rejected
        // status, so it does not count here.
        if (i.Status == ComplaintStatus.Resolved && (i.Resolution is null || i.Resolution == ComplaintResolution.Rejection))
            errors["resolution"] = ["Vybavená reklamácia potrebuje spôsob vybavenia (oprava, výmena, vrátenie peňazí alebo zľava)."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>Zapíše vstupné polia reklamácie — partner + pôvodný doklad, tovar a množstvo, dôvod, stav a záverečné polia podľa stavu.</summary>
    public static async Task ApplyAsync(AppDbContext db, Complaint x, ComplaintInput i)
    {
        // Existence checks run here and not in Validate because they need the database; all
        // lookups are read-only because only a few values are copied.
        var errors = new Dictionary<string, string[]>();
        // A null PartnerId finds no row, so it also ends in the "does not exist" error.
        var partner = await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == i.PartnerId);
        if (partner is null) errors["partnerId"] = ["Partner neexistuje."];
        Document? doc = null;
        if (i.SourceDocumentId is { } did)
        {
            doc = await db.Documents.AsNoTracking().FirstOrDefaultAsync(d => d.Id == did);
            if (doc is null) errors["sourceDocumentId"] = ["Doklad neexistuje."];
            else
            {
                // Only issued invoices and cash receipts can be the source of a complaint; the
                // message names the actual document type so the user sees why it was refused.
                if (doc.Type is not (DocumentType.IssuedInvoice or DocumentType.CashReceipt))
                    errors["sourceDocumentId"] = ["Zdrojový doklad musí byť odoslaná faktúra alebo príjmový pokladničný doklad (" + doc.Number + " je " + DocumentService.TypeName(doc.Type).ToLowerInvariant() + ")."];
                else if (doc.PartnerId is { } docPartner && i.PartnerId is { } selected && docPartner != selected)
                    errors["sourceDocumentId"] = ["Doklad " + doc.Number + " patrí inému partnerovi."];
            }
        }
        StockItem? stockItem = null;
        if (i.StockItemId is { } sid)
        {
            stockItem = await db.StockItems.AsNoTracking().FirstOrDefaultAsync(s => s.Id == sid);
            if (stockItem is null) errors["stockItemId"] = ["Skladová karta neexistuje."];
        }
        // Nothing is written to the entity until every lookup has passed, so a failed call leaves
        // the complaint unchanged.
        if (errors.Count > 0) throw ApiException.Validation(errors);

        x.ReceivedAt = i.ReceivedAt;
        // An explicit deadline is kept as given; otherwise it is 30 days after receipt, so a
        // complaint received on day number N gets a deadline on day N+30.
        x.DeadlineAt = i.DeadlineAt ?? Deadline(i.ReceivedAt);
        // The partner name is copied onto the complaint, so later changes to the partner do not
        // alter it; the null-forgiving operator is valid because a missing partner threw above.
        x.PartnerId = partner!.Id;
        x.PartnerName = partner.Name;
        x.SourceDocumentId = doc?.Id;
        x.SourceDocumentNumber = doc?.Number;
        // A blank description falls back to the stock card name; stockItem is not null here only
        // if Validate has already required a stock card for a blank description.
        x.ItemDescription = string.IsNullOrWhiteSpace(i.ItemDescription) ? stockItem!.Name : i.ItemDescription!.Trim();
        x.StockItemId = stockItem?.Id;
        x.Quantity = i.Quantity;
        x.Reason = i.Reason.Trim();
        x.Note = Clean(i.Note);
        // Status fields are written last because ApplyStatus compares the resolved date with the
        // ReceivedAt just set above.
        ApplyStatus(x, i.Status, i.Resolution, i.ResolvedAt);
    }

    /// <summary>Závisí len od stavu: konečný stav (vybavená alebo zamietnutá) dopĺňa Resolution a ResolvedAt, otvorený stav ich zmaže.</summary>
    public static void ApplyStatus(Complaint x, ComplaintStatus status, ComplaintResolution? resolution, DateOnly? resolvedAt)
    {
        // Repeats the Validate checks so that callers changing only the status still get the same
        // rules.
        var errors = new Dictionary<string, string[]>();
        if (!Enum.IsDefined(status)) errors["status"] = ["Stav musí byť Received, InProgress, Accepted, Rejected alebo Resolved."];
        if (resolution is { } r && !Enum.IsDefined(r)) errors["resolution"] = ["Spôsob vybavenia musí byť Repair, Replacement, Refund, Discount alebo Rejection."];
        if (status == ComplaintStatus.Resolved && (resolution is null || resolution == ComplaintResolution.Rejection))
            errors["resolution"] = ["Vybavená reklamácia potrebuje spôsob vybavenia (oprava, výmena, vrátenie peňazí alebo zľava)."];
        // Compares against the stored received date, so this must run after ReceivedAt is set on
        // the entity.
        if (resolvedAt is { } rs && rs < x.ReceivedAt)
            errors["resolvedAt"] = ["Dátum vybavenia nemôže byť pred dátumom prijatia."];
        if (errors.Count > 0) throw ApiException.Validation(errors);

        x.Status = status;
        // Rejected always forces Rejection, Received clears any resolution, and InProgress,
        // Accepted or Resolved keep the given one but drop a stray Rejection.
        x.Resolution = status switch
        {
            ComplaintStatus.Rejected => ComplaintResolution.Rejection,
            ComplaintStatus.Received => null,
            _ => resolution == ComplaintResolution.Rejection ? null : resolution,
        };
        // A closed complaint keeps the given date, then any earlier resolved date, then today; for
        // example, resolving without a date and with no earlier one stamps today. Any open status
        // clears the date.
        x.ResolvedAt = IsOpen(status) ? null : (resolvedAt ?? x.ResolvedAt ?? Today());
    }

    /// <summary>
    /// Turns blank or whitespace-only text into null so empty notes are stored as missing.
    /// </summary>
    private static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>Číslo reklamácie „rok/poradie“ (napr. „2026/0001“) — poradie začína každý rok nanovo.</summary>
    public static string FormatNumber(int year, int sequence)
        => $"{year}/{sequence.ToString("0000", System.Globalization.CultureInfo.InvariantCulture)}";

    /// <summary>Najbližšie voľné poradové číslo reklamácie v roku — MAX + 1 nad tabuľkou Complaints.</summary>
    public static async Task<int> NextSequenceAsync(AppDbContext db, int year)
        => (await db.Complaints.Where(x => x.Year == year).Select(x => (int?)x.Sequence).MaxAsync()) is { } last ? last + 1 : 1;

    /// <summary>Rozpozná porušenie unikátneho indexu poradového čísla alebo čísla reklamácie (aj hlášku SQLite bez názvu indexu).</summary>
    public static bool IsSequenceConflict(DbUpdateException ex)
    {
        // Walks the whole inner-exception chain because the provider's message is often nested
        // under the update exception.
        for (var e = (Exception?)ex; e is not null; e = e.InnerException)
        {
            // Messages from providers that name the violated index match here.
            if (e.Message.Contains(IndexName, StringComparison.Ordinal)
                || e.Message.Contains(NumberIndexName, StringComparison.Ordinal))
                return true;
            // SQLite names columns and not the index, for example "UNIQUE constraint failed:
            // Complaints.CompanyId, Complaints.Year, Complaints.Sequence".
            if (e.Message.Contains("UNIQUE constraint failed", StringComparison.Ordinal)
                && (e.Message.Contains("Complaints.Sequence", StringComparison.Ordinal)
                    || e.Message.Contains("Complaints.Number", StringComparison.Ordinal)))
                return true;
        }
        return false;
    }

    /// <summary>Priradí reklamácii nové číslo a uloží — ak medzitým iný používateľ obsadil číslo, skúsi sa ďalšie voľné číslo roka.</summary>
    public static async Task SaveNumberedAsync(AppDbContext db, Complaint x, int year)
    {
        // Each attempt reads the current maximum again, so a number taken by another user is
        // skipped on the next attempt.
        for (var attempt = 1; ; attempt++)
        {
            x.Year = year;
            x.Sequence = await NextSequenceAsync(db, year);
            x.Number = FormatNumber(year, x.Sequence);
            try
            {
                // The entity stays in the context after a failed save, so the next
                // SaveChangesAsync tries the same insert again with the new number.
                await db.SaveChangesAsync();
                return;
            }
            catch (DbUpdateException ex) when (IsSequenceConflict(ex))
            {
                // After the tenth conflict the client gets a conflict error naming the last number
                // tried; other database errors are not caught and pass through unchanged.
                if (attempt >= NumberAttempts)
                    throw ApiException.Conflict("Číslo reklamácie " + x.Number + " medzitým použil iný používateľ – skúste uložiť znova.", "complaint_number_exists");
                await SequenceRetry.BackoffAsync(attempt);
            }
        }
    }

    /// <summary>Stavy reklamácie a ich slovenské názvy.</summary>
    public static readonly IReadOnlyDictionary<ComplaintStatus, string> StatusLabels = new Dictionary<ComplaintStatus, string>
    {
        [ComplaintStatus.Received] = "Prijatá",
        [ComplaintStatus.InProgress] = "V riešení",
        [ComplaintStatus.Accepted] = "Uznaná",
        [ComplaintStatus.Rejected] = "Zamietnutá",
        [ComplaintStatus.Resolved] = "Vybavená",
    };

    /// <summary>Spôsoby vybavenia a ich slovenské názvy.</summary>
    public static readonly IReadOnlyDictionary<ComplaintResolution, string> ResolutionLabels = new Dictionary<ComplaintResolution, string>
    {
        [ComplaintResolution.Repair] = "Oprava",
        [ComplaintResolution.Replacement] = "Výmena",
        [ComplaintResolution.Refund] = "Vrátenie peňazí",
        [ComplaintResolution.Discount] = "Zľava z ceny",
        [ComplaintResolution.Rejection] = "Zamietnutie",
    };

    /// <summary>
    /// The last two values are the overdue flag and the days left until the deadline; for example,
    /// a deadline on day N+3 gives 3, one two days past gives -2, and a closed complaint gives
    /// null.
    /// </summary>
    public static ComplaintDto ToDto(Complaint x)
    {
        var today = Today();
        var open = IsOpen(x.Status);
        return new(x.Id, x.Year, x.Sequence, x.Number, x.ReceivedAt, x.DeadlineAt, x.PartnerId, x.PartnerName,
            x.SourceDocumentId, x.SourceDocumentNumber, x.ItemDescription, x.StockItemId, x.Quantity, x.Reason,
            x.Status, x.Resolution, x.ResolvedAt, x.Note, x.CreditNoteId, x.CreditNoteNumber,
            open && x.DeadlineAt < today, open ? x.DeadlineAt.DayNumber - today.DayNumber : null);
    }

    /// <summary>Filtre zoznamu reklamácií z query parametrov — status, otvorené, po lehote, partner, zdrojový doklad, rok, hľadanie v čísle, partnerovi, predmete, dôvode, zdrojovom doklade, dobropise aj poznámke.</summary>
    public static IQueryable<Complaint> Filter(IQueryable<Complaint> query, HttpRequest req)
    {
        // Invalid or missing query values fail their TryParse and add no condition, so a bad
        // parameter widens the list instead of causing an error.
        var today = Today();
        if (Enum.TryParse<ComplaintStatus>(req.Query["status"], true, out var status))
            query = query.Where(x => x.Status == status);
        // "open=true" keeps complaints that are not resolved or rejected, and "open=false" keeps
        // only those, matching IsOpen.
        if (bool.TryParse(req.Query["open"], out var open))
            query = open ? query.Where(x => x.Status != ComplaintStatus.Resolved && x.Status != ComplaintStatus.Rejected)
                : query.Where(x => x.Status == ComplaintStatus.Resolved || x.Status == ComplaintStatus.Rejected);
        // Only "overdue=true" filters; "false" adds nothing instead of excluding overdue
        // complaints. This filter repeats the IsOverdue rule in a form the database can run.
        if (bool.TryParse(req.Query["overdue"], out var overdue) && overdue)
            query = query.Where(x => x.Status != ComplaintStatus.Resolved && x.Status != ComplaintStatus.Rejected && x.DeadlineAt < today);
        if (Guid.TryParse(req.Query["partnerId"], out var partnerId))
            query = query.Where(x => x.PartnerId == partnerId);
        if (Guid.TryParse(req.Query["sourceDocumentId"], out var documentId))
            query = query.Where(x => x.SourceDocumentId == documentId);
        if (int.TryParse(req.Query["year"], out var year))
            query = query.Where(x => x.Year == year);

        // Only the first "search" value is used, trimmed; a blank value adds no condition.
        var search = req.Query["search"].FirstOrDefault()?.Trim();
        if (!string.IsNullOrEmpty(search))
        {
            // The nullable columns are checked for null first so that Contains is never called on
            // a missing value.
            var s = search;
            query = query.Where(x => x.Number.Contains(s)
                || x.PartnerName.Contains(s)
                || x.ItemDescription.Contains(s)
                || x.Reason.Contains(s)
                || (x.SourceDocumentNumber != null && x.SourceDocumentNumber.Contains(s))
                || (x.CreditNoteNumber != null && x.CreditNoteNumber.Contains(s))
                || (x.Note != null && x.Note.Contains(s)));
        }
        return query;
    }

    /// <summary>Triedenie zoznamu reklamácií — pri zhode rozhoduje poradie, aby každá reklamácia mala jednoznačnú pozíciu.</summary>
    public static IOrderedQueryable<Complaint> Sort(IQueryable<Complaint> query, string? sort, bool desc) => sort switch
    {
        "number" => desc ? query.OrderByDescending(x => x.Year).ThenByDescending(x => x.Sequence) : query.OrderBy(x => x.Year).ThenBy(x => x.Sequence),
        "deadlineAt" => desc ? query.OrderByDescending(x => x.DeadlineAt).ThenByDescending(x => x.Year).ThenByDescending(x => x.Sequence)
            : query.OrderBy(x => x.DeadlineAt).ThenBy(x => x.Year).ThenBy(x => x.Sequence),
        "partnerName" => desc ? query.OrderByDescending(x => x.PartnerName).ThenByDescending(x => x.Year).ThenByDescending(x => x.Sequence)
            : query.OrderBy(x => x.PartnerName).ThenBy(x => x.Year).ThenBy(x => x.Sequence),
        "itemDescription" => desc ? query.OrderByDescending(x => x.ItemDescription).ThenByDescending(x => x.Year).ThenByDescending(x => x.Sequence)
            : query.OrderBy(x => x.ItemDescription).ThenBy(x => x.Year).ThenBy(x => x.Sequence),
        "status" => desc ? query.OrderByDescending(x => x.Status).ThenByDescending(x => x.Year).ThenByDescending(x => x.Sequence)
            : query.OrderBy(x => x.Status).ThenBy(x => x.Year).ThenBy(x => x.Sequence),
        "resolvedAt" => desc ? query.OrderByDescending(x => x.ResolvedAt).ThenByDescending(x => x.Year).ThenByDescending(x => x.Sequence)
            : query.OrderBy(x => x.ResolvedAt).ThenBy(x => x.Year).ThenBy(x => x.Sequence),
        // Prijatie: bez súvisiaceho stĺpca alebo zlá hodnota "sort" znamená najnovšie prijaté prvé.
        "receivedAt" when !desc => query.OrderBy(x => x.ReceivedAt).ThenBy(x => x.Sequence),
        _ => query.OrderByDescending(x => x.ReceivedAt).ThenByDescending(x => x.Sequence),
    };
}
