/*
 * Computes and posts year-end exchange-rate differences on unpaid foreign-currency invoices.
 * OpenItemsAsync turns each open non-EUR issued or received invoice into an item that compares its
 * remaining amount at the book rate with the year-end rate. StatusAsync reports those items
 * together with totals and the entries already posted. RevalueAsync first calls CancelAsync for
 * the same year, then posts one journal entry per currency and stamps each item's document with
 * the year-end rate and date. Entries are tied to a year by Origin plus the year, and documents by
 * RevaluedAt equal to the year end; CancelAsync relies on both markers to find what to undo.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Fx;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Kurzové rozdiely z pohľadavok/záväzkov v cudzej mene.</summary>
public static class FxDifferences
{
    /// <summary>Značka účtovných dokladov tejto revalvácie (JournalEntry.Origin).</summary>
    public const string Origin = "fx-saldo:";

    /// <summary>Stav: nevyrovnané faktúry v cudzej mene a čakajúce položky k danému roku.</summary>
    public static async Task<object> StatusAsync(AppDbContext db, ICompanyContext cc, int year, Dictionary<string, decimal>? rates)
    {
        var companyId = cc.RequireCompany();
        var fy = await FiscalYears.ByYearAsync(db, companyId, year);
        // When the fiscal year is not set up, the status falls back to 31 December of the
        // requested year instead of failing.
        var asOf = fy?.To ?? new DateOnly(year, 12, 31);
        var items = await OpenItemsAsync(db, asOf, rates);
        var entries = await db.JournalEntries.Include(e => e.Lines)
            .Where(e => e.Origin == Origin + year)
            .OrderBy(e => e.Number).ToListAsync();
        var currencies = items.Select(i => i.Currency).Distinct().OrderBy(c => c).ToList();
        var usedRates = new Dictionary<string, decimal?>();
        // Within one OpenItemsAsync call all items of a currency share the cached year-end rate,
        // so taking it from the first item is representative.
        foreach (var c in currencies) usedRates[c] = items.First(i => i.Currency == c).YearEndRate;
        var accts = await FxAccounts.ResolveAsync(db, companyId);
        // Items whose Difference is null fail both comparisons, so items without a rate count in
        // neither total; outEur holds losses as positive amounts.
        var inEur = Money.R2(items.Where(i => i.Difference > 0).Sum(i => i.Difference ?? 0));
        var outEur = Money.R2(items.Where(i => i.Difference < 0).Sum(i => -(i.Difference ?? 0)));
        var entryDtos = entries.Select(e => new EntryBrief(e.Id, e.Number, e.Date, e.Description,
            e.Lines.Count, Money.R2(e.Lines.Sum(l => l.Debit)), e.IsLocked)).ToList();
        var account = new { loss = accts.Loss, gain = accts.Gain, nonTax = accts.NonTax };
        // Counts the documents that a revaluation ending on this exact date has stamped.
        var revaluedCount = await db.Documents.CountAsync(d => d.RevaluedAt == asOf);
        return new
        {
            year,
            asOf,
            items,
            currencies,
            usedRates,
            totals = new { inEur, outEur },
            entries = entryDtos,
            account,
            revaluedCount
        };
    }

    /// <summary>Otvorené položky v cudzej mene so saldo-prepočtom k <paramref name="asOf"/>.</summary>
    public static async Task<List<FxOpenItem>> OpenItemsAsync(AppDbContext db, DateOnly asOf, Dictionary<string, decimal>? rates)
    {
        var docs = await db.Documents.Include(d => d.Payments).Include(d => d.Items)
            .Where(d => d.Currency != "EUR"
                        && (d.Type == DocumentType.IssuedInvoice || d.Type == DocumentType.ReceivedInvoice)
                        && d.Status != DocumentStatus.Cancelled
                        && d.Status != DocumentStatus.Draft
                        && d.IssueDate <= asOf)
            .ToListAsync();
        var rules = await db.PostingRules.ToDictionaryAsync(r => r.DocumentType);
        var result = new List<FxOpenItem>();
        var rateCache = new Dictionary<string, decimal?>();
        foreach (var d in docs)
        {
            // Only payments dated on or before asOf reduce the balance. For example, with a gross
            // total of 1000, a payment of 400 before year end and 600 after it, 600 is still open.
            var paidByAsOf = d.Payments.Where(p => p.Date <= asOf).Sum(p => p.Amount);
            var remaining = Money.R2(d.TotalGross - paidByAsOf);
            // A remainder of 0.004 or less counts as settled, and so does an overpayment, whose
            // remainder is negative.
            if (remaining <= 0.004m) continue; // uhradená
            // Bežný kurz položky = revalvačný kurz z predošlého roku, inak kurz dokladu.
            var rate = d.RevaluedRate is > 0 && d.RevaluedAt is { } rDate && rDate < asOf
                ? d.RevaluedRate.Value
                : d.ExchangeRate;
            // The revalued rate is used only when it was stamped strictly before asOf. A rerun for
            // the same year therefore starts again from the invoice's own rate rather than from
            // its own previous stamp.
            var bookEur = Money.ToEur(remaining, d.Currency, rate);
            // Kurz 31. 12.: zo vstupu, inak z kurzového lístka.
            if (!rateCache.TryGetValue(d.Currency, out var yearEndFx))
            {
                decimal y;
                // A positive rate from the input wins. Otherwise the latest stored rate dated on
                // or before asOf is used, or null if there is none. Null is cached too, so each
                // currency is looked up at most once.
                if (rates is not null && rates.TryGetValue(d.Currency, out y) && y > 0) yearEndFx = y;
                else yearEndFx = await db.ExchangeRates
                    .Where(x => x.Currency == d.Currency && x.Date <= asOf)
                    .OrderByDescending(x => x.Date).Select(x => (decimal?)x.Rate)
                    .FirstOrDefaultAsync();
                rateCache[d.Currency] = yearEndFx;
            }
            // Without a positive year-end rate, both the EUR value and the difference stay null;
            // RevalueAsync refuses to post in that case.
            decimal? fxEur = yearEndFx is > 0 ? Money.ToEur(remaining, d.Currency, yearEndFx.Value) : null;
            // Opening items carry their balance account on their first line. Any other item, or an
            // opening item without one, takes the payable or receivable account from the posting
            // rule for its type, with a fixed default.
            var account = d.IsOpeningItem && d.Items.Count > 0 ? d.Items[0].AccountNumber ?? "" : "";
            if (account == "")
            {
                account = DocumentService.IsPayable(d.Type)
                    ? rules.GetValueOrDefault(d.Type)?.PayableAccount ?? "321.000"
                    : rules.GetValueOrDefault(d.Type)?.ReceivableAccount ?? "311.000";
            }
            result.Add(new FxOpenItem(d.Id, d.Number, d.Type, d.PartnerName, d.Currency, remaining,
                rate, bookEur, yearEndFx, fxEur, fxEur is null ? null : Money.R2(fxEur.Value - bookEur), account));
        }
        // This ordering also fixes the order of entries and lines in RevalueAsync.
        return result.OrderBy(i => i.Currency).ThenBy(i => i.Type).ThenBy(i => i.Number).ToList();
    }

    /// <summary>Zaúčtovanie kurzových rozdielov + uloženie revalvačného kurzu na doklady.</summary>
    public static async Task<object> RevalueAsync(AppDbContext db, ICompanyContext cc, FxRevaluationInput input)
    {
        var companyId = cc.RequireCompany();
        // Unlike StatusAsync, posting requires an existing fiscal year that is not closed.
        var fy = await db.FiscalYears.FirstOrDefaultAsync(f => f.CompanyId == companyId && f.Year == input.Year)
            ?? throw ApiException.BadRequest($"Účtovný rok {input.Year} nie je založený.");
        if (fy.IsClosed) throw ApiException.Conflict($"Účtovný rok {input.Year} je uzavretý.");
        var asOf = fy.To;
        // Zrušenie a nové zaúčtovanie v jednej transakcii: chyba nižšie ponechá pôvodnú revalváciu.
        await using var tx = db.Database.CurrentTransaction == null ? await db.Database.BeginTransactionAsync() : null;
        // CancelAsync saves its deletions at once, but they stay inside the transaction, so a
        // rerun replaces the earlier entries.
        await CancelAsync(db, cc, input.Year); // idempotentné preúčtovanie
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToListAsync();
        // Accepts the requested account trimmed, or the fallback when none is given. Either way it
        // must be an active account.
        string Pick(string? requested, string fallback, string label)
        {
            var n = string.IsNullOrWhiteSpace(requested) ? fallback : requested.Trim();
            if (!accounts.Contains(n)) throw ApiException.BadRequest($"{label} {n} nie je v účtovom rozvrhu.");
            return n;
        }
        var accts = await FxAccounts.ResolveAsync(db, companyId);
        var lossAcct = Pick(input.LossAccount, accts.Loss, "Účet kurzových strát");
        var gainAcct = Pick(input.GainAccount, accts.Gain, "Účet kurzových ziskov");
        var items = await OpenItemsAsync(db, asOf, input.Rates);
        // Any currency without a year-end rate aborts the whole run before new entries are added.
        var missingRate = items.Where(i => i.YearEndRate == null).Select(i => i.Currency).Distinct().ToList();
        if (missingRate.Count > 0)
            throw ApiException.BadRequest($"Chýba kurz k 31. 12. {input.Year} pre menu "
                + $"{string.Join(", ", missingRate)} – zadajte ho vo formulári alebo do kurzového lístka.");
        // These tracked documents are needed for partner IDs and for stamping the revaluation.
        var docs = await db.Documents.Where(d => items.Select(i => i.DocumentId).Contains(d.Id)).ToListAsync();
        var nextNumber = await JournalNumbers.NextAsync(db, companyId, input.Year);
        var created = new List<JournalEntry>();
        // Items with a zero or null difference get no lines, but they are still stamped below.
        foreach (var g in items.Where(i => i.Difference is not null && i.Difference != 0)
                                .GroupBy(i => i.Currency).OrderBy(g => g.Key))
        {
            var rate = g.First().YearEndRate!.Value;
            var header = $"Kurzové rozdiely saldokonto {input.Year} – {g.Key} (kurz {rate:0.####})";
            var je = new JournalEntry
            {
                CompanyId = companyId, FiscalYear = input.Year, Date = asOf, Number = nextNumber++,
                Description = header, IsSystem = true, Origin = Origin + input.Year,
                SearchKey = SearchText.Key(header)
            };
            var lineNo = 1;
            foreach (var i in g)
            {
                var diff = i.Difference!.Value;
                var abs = Math.Abs(diff);
                var partnerId = docs.First(d => d.Id == i.DocumentId).PartnerId;
                var memo = $"Kurzový rozdiel {i.Number} ({i.Remaining:0.00} {i.Currency})";
                // For an issued invoice a gain is a debit on the receivable; for a received
                // invoice a gain is a negative difference that lowers the payable. For example, an
                // issued invoice with a difference of +20 EUR gets debit receivable 20 and credit
                // gain 20, while -20 gets debit loss 20 and credit receivable 20.
                bool debitIsFx = i.Type == DocumentType.IssuedInvoice ? diff > 0 : diff < 0;
                je.Lines.Add(new JournalLine
                {
                    JournalEntryId = je.Id, LineNo = lineNo++,
                    AccountNumber = debitIsFx ? i.Account : lossAcct,
                    Debit = abs, Credit = 0, PartnerId = partnerId, Text = memo
                });
                // Each item adds a matching debit and credit of the same amount, so every entry
                // balances.
                je.Lines.Add(new JournalLine
                {
                    JournalEntryId = je.Id, LineNo = lineNo++,
                    AccountNumber = debitIsFx ? gainAcct : i.Account,
                    Debit = 0, Credit = abs, PartnerId = partnerId, Text = memo
                });
            }
            db.JournalEntries.Add(je);
            created.Add(je);
        }
        // Every open item is stamped, so next year's OpenItemsAsync uses this year-end rate as its
        // book rate.
        foreach (var i in items)
        {
            var d = docs.First(d => d.Id == i.DocumentId);
            d.RevaluedRate = i.YearEndRate;
            d.RevaluedAt = asOf;
        }
        await db.SaveChangesAsync();
        if (tx is not null) await tx.CommitAsync();
        // The entries were created just now, so they are reported as not locked.
        return new
        {
            year = input.Year,
            entries = created.Select(e => new EntryBrief(e.Id, e.Number, e.Date, e.Description,
                e.Lines.Count, Money.R2(e.Lines.Sum(l => l.Debit)), false)).ToList(),
            itemsUpdated = items.Count,
            inEur = Money.R2(items.Where(i => i.Difference > 0).Sum(i => i.Difference ?? 0)),
            outEur = Money.R2(items.Where(i => i.Difference < 0).Sum(i => -(i.Difference ?? 0)))
        };
    }

    /// <summary>Zrušenie revalvácie roka: zmaže jej účtovné doklady a revalvačné kurzy z dokladov.</summary>
    public static async Task CancelAsync(AppDbContext db, ICompanyContext cc, int year)
    {
        var companyId = cc.RequireCompany();
        var fy = await FiscalYears.ByYearAsync(db, companyId, year);
        var asOf = fy?.To ?? new DateOnly(year, 12, 31);
        // The revaluation's entries are found only through the Origin marker with the year
        // appended.
        var existing = await db.JournalEntries.Include(e => e.Lines)
            .Where(e => e.Origin == Origin + year).ToListAsync();
        // A single locked entry blocks the whole cancellation, and nothing is deleted.
        if (existing.Any(e => e.IsLocked))
            throw ApiException.Conflict("Doklady kurzových rozdielov sú v uzamknutom období.");
        db.JournalEntries.RemoveRange(existing);
        // Clearing the stamps makes the next OpenItemsAsync fall back to the documents' own rates
        // or to earlier revaluations.
        foreach (var d in await db.Documents.Where(d => d.RevaluedAt == asOf).ToListAsync())
        {
            d.RevaluedRate = null;
            d.RevaluedAt = null;
        }
        // Saves immediately; when called from RevalueAsync, this runs inside its transaction.
        await db.SaveChangesAsync();
    }
}
