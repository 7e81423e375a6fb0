/*
 * Reads and writes the year-end revaluation of foreign-currency cash registers and bank accounts
 * against their EUR ledger balances. ItemsAsync builds one row per register or account, with its
 * foreign balance, its EUR book balance, the rate, the EUR value at that rate and the difference.
 * StatusAsync reports those rows, and RevalueAsync turns the non-zero differences into two-line
 * journal entries dated on the last day of the year. RevalueAsync first calls CancelAsync, so only
 * one set of entries per year, tagged with Origin plus the year, exists at a time; the cancel and
 * the new posting share one transaction.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Fx;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Precenenie pokladní a bankových účtov vedených v cudzej mene ku koncu účtovného roka.
/// Kurzové rozdiely sa zaúčtujú na osobitné doklady; kurz zadá používateľ alebo sa vezme z kurzového lístka.</summary>
public static class FxCash
{
    /// <summary>Pôvod dokladov kurzových rozdielov; nasleduje za ním účtovný rok.</summary>
    public const string Origin = "fx-cash:";

    /// <summary>Stav ku koncu účtovného roka: cudzomenové pokladne a bankové účty so zostatkom, kurzom, prepočtom v EUR
    /// a kurzovým rozdielom voči zúčtovaciemu účtu, spolu s už zaúčtovanými dokladmi a predvolenými účtami.</summary>
    public static async Task<object> StatusAsync(AppDbContext db, ICompanyContext cc, int year, Dictionary<string, decimal>? rates)
    {
        var companyId = cc.RequireCompany();
        // Both status and posting are refused unless the company keeps double-entry books.
        await CompanyEndpoints.RequireDoubleEntryAsync(db, companyId);
        var fy = await FiscalYears.ByYearAsync(db, companyId, year) ?? throw ApiException.BadRequest($"Účtovný rok {year} nie je založený.", null);
        var items = await ItemsAsync(db, fy, rates);
        var entries = await db.JournalEntries.Include(e => e.Lines)
                              .Where(e => e.Origin == Origin + year)
                              .OrderBy(e => e.Number)
                              .ToListAsync();
        // Each currency appears once, sorted, so the client gets one rate field per currency.
        var currencies = items.Select(i => i.Currency).Distinct().OrderBy(c => c).ToList();
        var used = new Dictionary<string, decimal?>();
        foreach (var c in currencies)
            used[c] = items.First(i => i.Currency == c).YearEndRate;
        var (loss, gain, nonTax) = await DefaultAccountsAsync(db, companyId);
        return new
        {
            year,
            period = fy.To,
            items,
            currencies,
            yearEndRates = used,
            totals = new
            {
                profit = Money.R2(items.Where(i => i.Difference > 0).Sum(i => i.Difference!.Value)),
                loss = Money.R2(items.Where(i => i.Difference < 0).Sum(i => -i.Difference!.Value))
            },
            entries = entries.Select(e => new EntryBrief(e.Id, e.Number, e.Date, e.Description, e.Lines.Count,
                        Money.R2(e.Lines.Sum(l => l.Debit)), e.IsLocked)).ToList(),
            defaults = new { lossAccount = loss, gainAccount = gain, nonTaxAccount = nonTax }
        };
    }

    /// <summary>Predvolené účty kurzových strát a ziskov.</summary>
    private static async Task<(string loss, string gain, bool nonTax)> DefaultAccountsAsync(AppDbContext db, Guid companyId)
    {
        // Only passes through the shared loss and gain account resolution; the third value is
        // returned as nonTax.
        var r = await Fx.FxAccounts.ResolveAsync(db, companyId);
        return (r.Loss, r.Gain, r.NonTax);
    }

    /// <summary>Pokladne a bankové účty v cudzej mene so zostatkom k poslednému dňu roka, kurzom (zadaným alebo posledným z kurzového lístka),
    /// prepočtom v EUR a rozdielom voči stavu zúčtovacieho účtu.</summary>
    public static async Task<List<FxCashItem>> ItemsAsync(AppDbContext db, FiscalYear fy, Dictionary<string, decimal>? rates)
    {
        var asOf = fy.To;
        var rateCache = new Dictionary<string, decimal?>();
        async Task<decimal?> RateAsync(string cur)
        {
            // A manual rate applies only when it is positive, and it is not cached; zero or a
            // negative value falls back to the latest rate on the rate list.
            if (rates != null && rates.TryGetValue(cur, out var manual) && manual > 0)
                return manual;
            // The cache also keeps null results, so a currency with no rate is looked up only once
            // per call.
            if (!rateCache.TryGetValue(cur, out var r))
            {
                r = (await ExchangeRateEndpoints.LatestAsync(db, cur, asOf))?.Rate;
                rateCache[cur] = r;
            }
            return r;
        }
        var ledger = await AccountingPeriods.BalanceLinesAsync(db, asOf);
        // Accounts whose number starts with 0 to 4 count every ledger line up to the year end; all
        // other accounts count only lines from the start of the year.
        decimal BookBalance(string account) => Money.R2(ledger.Where(l => l.AccountNumber == account && (l.Date >= fy.From || l.AccountNumber[0] is >= '0' and <= '4')).Sum(l => l.Debit - l.Credit));
        var items = new List<FxCashItem>();
        var cashRegs = await db.CashRegisters
            .Where(r => r.IsActive && r.Currency != "EUR")
            .OrderBy(r => r.Code)
            .ToListAsync();
        foreach (var r in cashRegs)
        {
            var fb = await CashValuations.ForeignBalanceAsync(db, r.Id, asOf);
            var bookEur = BookBalance(r.AccountNumber);
            // A register is left out only when both its foreign balance and its EUR book balance
            // are zero.
            if (fb == 0 && bookEur == 0) continue;
            var rate = await RateAsync(r.Currency);
            // The rate is foreign units per euro. For example, 1,100.00 USD at 1.10 is 1,000.00
            // EUR; with 980.00 EUR on the books, the difference is +20.00, a gain.
            var expected = rate is > 0 ? Money.R2(fb / rate.Value) : (decimal?)null;
            items.Add(new FxCashItem("cash", r.Id, r.Code, r.Name, r.Currency, r.AccountNumber, fb, bookEur, rate, expected,
                expected is null ? null : Money.R2(expected.Value - bookEur), null));
        }
        var banks = await db.BankAccounts
            .Where(a => a.IsActive && a.Currency != "EUR")
            .OrderBy(a => a.SequenceNo)
            .ToListAsync();
        foreach (var acc in banks)
        {
            // The foreign balance is the closing balance of the newest statement on or before the
            // year end; on equal dates the higher statement number wins.
            var stmt = await db.BankStatements
                .Where(s => s.BankAccountId == acc.Id && s.StatementDate <= asOf)
                .OrderByDescending(s => s.StatementDate).ThenByDescending(s => s.Number)
                .FirstOrDefaultAsync();
            var bookEur = BookBalance(acc.AccountNumber);
            // With no statement the foreign balance is unknown. The row is still listed with a
            // note if the book balance is non-zero, but its expected value and difference stay
            // null.
            if (stmt is null)
            {
                if (bookEur != 0)
                    items.Add(new FxCashItem("bank", acc.Id, acc.Code ?? acc.Name, acc.Name, acc.Currency, acc.AccountNumber,
                        0, bookEur, await RateAsync(acc.Currency), null, null, "Účet nemá importovaný výpis k dátumu – zostatok v cudzej mene nie je známy, precenenie sa preskočí."));
                continue;
            }
            var closing = Money.R2(stmt.ClosingBalance);
            if (closing == 0 && bookEur == 0) continue;
            var rate = await RateAsync(acc.Currency);
            var expectedb = rate is > 0 ? Money.R2(closing / rate.Value) : (decimal?)null;
            items.Add(new FxCashItem("bank", acc.Id, acc.Code ?? acc.Name, acc.Name, acc.Currency, acc.AccountNumber, closing, bookEur, rate, expectedb,
                expectedb is null ? null : Money.R2(expectedb.Value - bookEur), null));
        }
        return items;
    }

    /// <summary>Zaúčtuje doklady kurzových rozdielov k poslednému dňu účtovného roka (pôvod <c>Origin</c> + rok) a na pokladniach
    /// zapíše dátum a kurz precenenia. Predchádzajúce doklady za rok sa najprv zrušia; pri chýbajúcom kurze sa vráti chyba.</summary>
    public static async Task<object> RevalueAsync(AppDbContext db, ICompanyContext cc, FxCashInput input)
    {
        var companyId = cc.RequireCompany();
        await CompanyEndpoints.RequireDoubleEntryAsync(db, companyId);
        var fy = await FiscalYears.ByYearAsync(db, companyId, input.Year) ?? throw ApiException.BadRequest($"Účtovný rok {input.Year} nie je založený.", null);
        // A closed year cannot be revalued.
        if (fy.IsClosed) throw ApiException.Conflict("Účtovný rok " + FiscalYears.Label(fy) + " je uzavretý.");
        // Zrušenie a nové zaúčtovanie v jednej transakcii: chyba nižšie ponechá pôvodnú revalváciu.
        await using var tx = db.Database.CurrentTransaction == null ? await db.Database.BeginTransactionAsync() : null;
        // CancelAsync saves inside the open transaction, so a failure further on also brings back
        // the entries it removed.
        await CancelAsync(db, cc, input.Year);   // opakované precenenie nahradí pôvodné doklady
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToListAsync();
        var (defLoss, defGain, _) = await DefaultAccountsAsync(db, companyId);
        // A blank requested account falls back to the resolved default; either way the number must
        // be an active account.
        var loss = Account(input.LossAccount, defLoss, "Účet kurzových strát", accounts);
        var gain = Account(input.GainAccount, defGain, "Účet kurzových ziskov", accounts);
        var items = await ItemsAsync(db, fy, input.Rates);
        // Any item without a rate stops the whole posting, including bank rows that had no
        // statement.
        var missing = items.Where(i => i.YearEndRate is null).Select(i => i.Currency).Distinct().ToList();
        if (missing.Count > 0)
            throw ApiException.BadRequest($"Chýba kurz k {fy.To:d. M. yyyy} pre menu {string.Join(", ", missing)} – zadajte ho vo formulári alebo do kurzového lístka.");

        // Entry numbers run on from the next free number in the year, one per posted item.
        var number = await JournalNumbers.NextAsync(db, companyId, input.Year);
        var created = new List<JournalEntry>();
        // Items with a null difference, such as banks without a statement, or with a zero
        // difference get no entry.
        foreach (var it in items.Where(i => i.Difference.HasValue && i.Difference != 0))
        {
            // The sign picks the direction of the lines, so both lines carry the absolute value.
            var amount = Math.Abs(it.Difference!.Value);
            var asset = it.Kind == "cash" ? "zPD" : "zBV";
            var description = $"Kurzové rozdiely {asset} {it.Code} – {FiscalYears.Label(fy)} ({it.ForeignBalance:0.00} {it.Currency}, kurz {it.YearEndRate:0.####})";
            var entry = new JournalEntry
            {
                CompanyId = companyId, FiscalYear = input.Year, Date = fy.To, Number = number++,
                Description = description, IsSystem = true, Origin = Origin + input.Year,
                SearchKey = SearchText.Key(description)
            };
            var text = $"Kurzový rozdiel {it.Code} ({it.Currency})";
            if (it.Difference > 0)   // kurz stúpol: majetok voči EUR je hodnotnejši → výnos
            {
                entry.Lines.Add(new JournalLine { JournalEntryId = entry.Id, LineNo = 1, AccountNumber = it.Account, Debit = amount, Text = text });
                entry.Lines.Add(new JournalLine { JournalEntryId = entry.Id, LineNo = 2, AccountNumber = gain, Credit = amount, Text = text });
            }
            else
            {
                // A negative difference debits the loss account and credits the asset account,
                // lowering its EUR balance to the revalued amount.
                entry.Lines.Add(new JournalLine { JournalEntryId = entry.Id, LineNo = 1, AccountNumber = loss, Debit = amount, Text = text });
                entry.Lines.Add(new JournalLine { JournalEntryId = entry.Id, LineNo = 2, AccountNumber = it.Account, Credit = amount, Text = text });
            }
            db.JournalEntries.Add(entry);
            created.Add(entry);
        }
        // Every cash register with a positive rate gets the revaluation date and rate, even when
        // its difference was zero and no entry was made.
        foreach (var r in items.Where(i => i.Kind == "cash" && i.YearEndRate is > 0))
        {
            var reg = await db.CashRegisters.FindAsync(r.Id);
            if (reg is not null) { reg.RevaluedAt = fy.To; reg.RevaluedRate = r.YearEndRate; }
        }
        await db.SaveChangesAsync();
        // The commit happens only when this method opened the transaction; otherwise the caller's
        // transaction decides.
        if (tx is not null) await tx.CommitAsync();
        return new
        {
            year = input.Year,
            entries = created.Select(e => new EntryBrief(e.Id, e.Number, e.Date, e.Description, e.Lines.Count,
                        Money.R2(e.Lines.Sum(l => l.Debit)), false)).ToList(),
            revaluedCount = items.Count,
            profit = Money.R2(items.Where(i => i.Difference > 0).Sum(i => i.Difference!.Value)),
            loss = Money.R2(items.Where(i => i.Difference < 0).Sum(i => -i.Difference!.Value))
        };
    }

    /// <summary>Vymaže existujúce doklady kurzových rozdielov za rok a vynuluje RevaluedAt/Rate na pokladniach.</summary>
    public static async Task CancelAsync(AppDbContext db, ICompanyContext cc, int year)
    {
        var companyId = cc.RequireCompany();
        await CompanyEndpoints.RequireDoubleEntryAsync(db, companyId);
        var fy = await FiscalYears.ByYearAsync(db, companyId, year);
        var entries = await db.JournalEntries.Include(e => e.Lines)
                              .Where(e => e.Origin == Origin + year)
                              .ToListAsync();
        // One locked entry blocks the cancel before anything is removed.
        if (entries.Any(e => e.IsLocked)) throw ApiException.Conflict("Doklady kurzových rozdielov sú v uzamknutom období.");
        db.JournalEntries.RemoveRange(entries);
        // When the year does not exist, its entries are still removed but no register is reset.
        if (fy is not null)
        {
            // Only registers whose revaluation date equals this year's end are reset, so
            // revaluations from other years stay.
            foreach (var r in await db.CashRegisters.Where(r => r.RevaluedAt == fy.To).ToListAsync())
            { r.RevaluedAt = null; r.RevaluedRate = null; }
        }
        await db.SaveChangesAsync();
    }

    private static string Account(string? requested, string fallback, string label, List<string> accounts)
    {
        // The requested number is trimmed before the lookup; for example, " 563 " becomes "563"
        // and must then be in the list of active accounts.
        var a = string.IsNullOrWhiteSpace(requested) ? fallback : requested!.Trim();
        if (!accounts.Contains(a))
            throw ApiException.BadRequest($"{label} {a} nie je v účtovom rozvrhu.");
        return a;
    }
}
