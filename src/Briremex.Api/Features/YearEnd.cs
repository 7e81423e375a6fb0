/*
 * Handles year-end processing for a double-entry company. It computes per-account balances for a
 * fiscal year, reports the year's status, and posts closing entries: result accounts (classes 5
 * and 6) go to a profit-and-loss account and balance sheet accounts (classes 0 to 4) go to a
 * closing balance account. It can also remove those closing entries, and it posts the next year's
 * opening entry. Every generated entry carries an Origin made of a prefix plus a year, and reruns
 * use it to find and delete earlier entries before posting again. BalancesAsync and
 * SzcpBalancesAsync feed both postings, while Pick, NewEntry and Add resolve accounts and build
 * entries and lines.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Closings;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class YearEnd
{
    /// <summary>
    /// Closing entries are tagged with the year being closed, for example "year-end:2024".
    /// </summary>
    public const string OriginClose = "year-end:";
    /// <summary>
    /// Carry-over entries are tagged with the target year, not the source year, so the carry-over
    /// from 2024 is "carry-over:2025".
    /// </summary>
    public const string OriginCarry = "carry-over:";

    // výsledkový účet (triedy 5 a 6)
    private static bool IsResultAccount(string n) => n.Length > 0 && (n[0] == '5' || n[0] == '6');

    // súvahový účet (triedy 0 až 4); 702 Konečný účet súvahový sa do seba neuzatvára
    private static bool IsBalanceSheetAccount(string n) => n.Length > 0 && n[0] is >= '0' and <= '4';

    /// <summary>
    /// Returns signed balances (debit minus credit) per account number as of the fiscal year's end.
    /// A positive value is a debit balance and a negative value is a credit balance. Accounts whose
    /// balance rounds to zero are left out.
    /// </summary>
    public static async Task<Dictionary<string, decimal>> BalancesAsync(AppDbContext db, int year)
    {
        var (from, to) = await FiscalYears.RangeForAsync(db, db.CurrentCompanyId, year);
        var lines = await AccountingPeriods.BalanceLinesAsync(db, to);

        var bal = new Dictionary<string, decimal>();
        // výsledok hospodárenia minulých období (zostatky výsledkových účtov pred začiatkom roka)
        // sa drží ako jedna súhrnná suma na účte 428.000
        decimal prior = 0;
        foreach (var l in lines)
        {
            // Only result-account lines dated before the year start are folded into the prior
            // result. Balance sheet lines from earlier years keep accumulating on their own
            // accounts.
            if (l.Date < from && IsResultAccount(l.AccountNumber))
                prior += l.Credit - l.Debit;
            else
                bal[l.AccountNumber] = bal.GetValueOrDefault(l.AccountNumber) + l.Debit - l.Credit;
        }
        // The prior result is credit minus debit, so subtracting it keeps the debit-minus-credit
        // sign. For example, an earlier profit of 100 leaves 428.000 at -100, a credit balance.
        if (prior != 0)
            bal["428.000"] = bal.GetValueOrDefault("428.000") - prior;
        // ToList materialises the keys first, because removing entries while enumerating the
        // dictionary itself would throw.
        foreach (var k in bal.Where(k => Math.Abs(k.Value) < 0.0005m).Select(k => k.Key).ToList())
            bal.Remove(k);
        return bal;
    }

    /* stav účtovnej závierky a prechodu na ďalší rok */
    public static async Task<object> StatusAsync(AppDbContext db, ICompanyContext cc, int? yearArg)
    {
        var companyId = cc.RequireCompany();
        await CompanyEndpoints.RequireDoubleEntryAsync(db, companyId);
        var fys = await db.FiscalYears.Where(f => f.CompanyId == companyId).OrderBy(f => f.Year).ToListAsync();
        var currentYear = DateTime.Today.Year;
        // The year is chosen in this order: the argument, then the current calendar year if it is
        // set up, then the latest year not after today, then the earliest year, then the current
        // year. For example, with only 2026 and 2027 set up and today in 2025, the result is 2026.
        var year = yearArg
            ?? (fys.Any(f => f.Year == currentYear) ? currentYear : fys.Where(f => f.Year <= currentYear).Select(f => (int?)f.Year).Max()
                ?? (fys.Count > 0 ? fys.Min(f => f.Year) : currentYear));
        var fy = fys.FirstOrDefault(f => f.Year == year);
        var nextFy = fys.FirstOrDefault(f => f.Year == year + 1);
        var closings = await db.JournalEntries.Include(e => e.Lines)
            .Where(e => e.Origin == OriginClose + year).OrderBy(e => e.Number).ToListAsync();
        var carries = await db.JournalEntries.Include(e => e.Lines)
            .Where(e => e.Origin == OriginCarry + (year + 1)).OrderBy(e => e.Number).ToListAsync();
        var accounts = await db.Accounts.Where(a => a.IsActive).ToListAsync();
        // Without a fiscal year the balances are empty, so every total below is zero.
        var bal = fy == null ? new Dictionary<string, decimal>() : await BalancesAsync(db, year);

        // Ignores zero balances and rounds each total to two decimals.
        decimal Sum(Func<KeyValuePair<string, decimal>, decimal> v) => Money.R2(bal.Where(k => k.Value != 0).Sum(v));
        // Revenue accounts hold credit balances, which are negative here, so they are negated to
        // give a positive revenue figure.
        var revenue = Sum(k => k.Key[0] == '6' ? -k.Value : 0m);       // výsledkové účty 6 plus kredit
        var expenses = Sum(k => k.Key[0] == '5' ? k.Value : 0m);          // výsledkové účty 5 plus debet
        // Assets are the positive balance sheet balances. Liabilities are the negated negative
        // ones, so 428.000 and other class 4 credit balances count as liabilities.
        var assets = Sum(k => IsBalanceSheetAccount(k.Key) && k.Value > 0 ? k.Value : 0m);
        var liab = Sum(k => IsBalanceSheetAccount(k.Key) && k.Value < 0 ? -k.Value : 0m);
        var result = Money.R2(revenue - expenses);
        // Account names for the balance list below; balances on inactive accounts get a null name.
        var names = accounts.ToDictionary(a => a.Number, a => a.Name);

        // Takes the lowest active account number with the prefix. If there is none, it falls back
        // to the prefix plus ".000", even when that account does not exist.
        string AccountFor(string prefix) =>
            accounts.Where(a => a.Number.StartsWith(prefix)).OrderBy(a => a.Number).Select(a => a.Number).FirstOrDefault() ?? prefix + ".000";

        return new
        {
            year,
            years = fys.Select(f => new { f.Year, f.IsClosed, f.YearEndClosedAt, f.CarriedOverAt }).ToList(),
            fiscalYear = fy == null ? null : new { fy.Id, fy.Year, fy.IsClosed, fy.YearEndClosedAt, fy.CarriedOverAt },
            closings = closings.Select(Brief).ToList(),
            next = new
            {
                year = year + 1,
                exists = nextFy != null,
                closed = nextFy?.IsClosed ?? false,
                carriedOverAt = nextFy?.CarriedOverAt,
                hasOpeningEntries = await AccountingPeriods.HasOpeningEntriesAsync(db, year + 1),
                carries = carries.Select(Brief).ToList(),
                protocol = nextFy?.CarryOverProtocol is { } json ? JsonSerializer.Deserialize<JsonElement>(json) : (JsonElement?)null,
            },
            totals = new
            {
                profit = revenue,
                loss = expenses,
                result,
                assets,
                liabilities = liab,
                imbalance = Money.R2(assets - liab - result),
                openingBalance = Money.R2(bal.Where(k => k.Key.StartsWith("701")).Sum(k => k.Value)),
                balances = bal
                    .OrderBy(k => k.Key)
                    .Select(k => new
                    {
                        account = k.Key,
                        name = names.GetValueOrDefault(k.Key),
                        amount = Money.R2(k.Value),
                        section = IsResultAccount(k.Key) ? "result" : IsBalanceSheetAccount(k.Key) ? "balance" : "other",
                    })
                    .ToList(),
            },
            accounts = new
            {
                resultAccount = AccountFor("710"),
                closingBalanceAccount = AccountFor("702"),
                openingBalanceAccount = AccountFor("701"),
                retainedAccount = AccountFor("431"),
            },
        };
    }

    /* účtovná závierka na účtoch: výsledkové účty 5/6 → 710, súvahové účty → 702 */
    public static async Task<object> CloseAsync(AppDbContext db, ICompanyContext cc, YearEndCloseInput input)
    {
        // The closing entries are dated on the last day of the fiscal year and are only allowed
        // while the year itself is not closed.
        var companyId = cc.RequireCompany();
        await CompanyEndpoints.RequireDoubleEntryAsync(db, companyId);
        var fy = await db.FiscalYears.FirstOrDefaultAsync(f => f.CompanyId == companyId && f.Year == input.Year)
            ?? throw ApiException.BadRequest($"Účtovný rok {input.Year} nie je založený.");
        if (fy.IsClosed)
            throw ApiException.Conflict($"Účtovný rok {FiscalYears.Label(fy)} je uzavretý – závierku účtovníctva nemožno vytvoriť ani zopakovať.", "period_closed");
        await AccountingClosings.EnsureOpenAsync(db, fy.To);
        var accounts = await db.Accounts.Where(a => a.IsActive).ToDictionaryAsync(a => a.Number);

        // Uses the requested account if given; otherwise the lowest active account starting with
        // 710. The account must exist in the active chart.
        var pl = Pick(accounts, input.ProfitLossAccount, "710", "Účet ziskov a strát");
        var cb = Pick(accounts, input.ClosingBalanceAccount, "702", "Konečný účet súvahový");

        var closeOrigin = OriginClose + input.Year;
        // Earlier closing entries of the same year are deleted and saved before BalancesAsync
        // runs, so the recomputed balances are read without them and a rerun replaces the old
        // result rather than adding to it.
        var old = await db.JournalEntries.Include(e => e.Lines).Where(e => e.Origin == closeOrigin).ToListAsync();
        if (old.Any(e => e.IsLocked))
            throw ApiException.Conflict("Doklady predchádzajúcej závierky účtovníctva sú v uzamknutom období.", "period_closed");
        db.JournalEntries.RemoveRange(old);
        await db.SaveChangesAsync();

        var bal = await BalancesAsync(db, input.Year);
        if (bal.Count == 0)
            throw ApiException.BadRequest($"Rok {input.Year} nemá žiadne zostatky na uzatvorenie.");

        var closeDate = fy.To;
        // The result entry takes this number. The balance entry gets the next number only when the
        // result entry has lines, so an empty result entry does not use up a number.
        var closeNo = await JournalNumbers.NextAsync(db, companyId, input.Year);
        var warnings = new List<string>();

        /* výsledkové účty → kredit/debet na 710 */
        var resultDesc = $"Závierka účtovníctva {input.Year} – uzatvorenie nákladov a výnosov ({pl})";
        // The locked flag is always false here, because a closed year has already been rejected.
        var resultEntry = NewEntry(companyId, input.Year, closeDate, closeNo, resultDesc, OriginClose + input.Year, JournalPeriod.Closing, fy.IsClosed);
        decimal profit = 0;
        // Each result account is zeroed against the profit-and-loss account. Profit accumulates
        // credit minus debit. For example, expense 501 at 300 and revenue 602 at -500 give a
        // profit of -300 + 500 = 200.
        foreach (var (acc, amt) in bal.Where(k => IsResultAccount(k.Key)).OrderBy(k => k.Key))
        {
            decimal a = Math.Abs(amt);
            if (amt > 0) // zostatok na debete (náklad) – debetne na 710
            {
                // Name is a local function declared further down; C# allows calling it before its
                // declaration.
                Add(resultEntry, pl, a, 0, Name(acc));
                Add(resultEntry, acc, 0, a, Name(acc));
                profit -= a;
            }
            else // zostatok na kredite (výnos) – kreditne na 710
            {
                Add(resultEntry, acc, a, 0, Name(acc));
                Add(resultEntry, pl, 0, a, Name(acc));
                profit += a;
            }
        }
        profit = Money.R2(profit);

        /* súvahové účty → zaradia sa na 702 Konečný účet súvahový */
        closeNo = closeNo + (resultEntry.Lines.Count > 0 ? 1 : 0);
        var balanceDesc = $"Závierka účtovníctva {input.Year} – uzatvorenie súvahových účtov ({cb})";
        var balanceEntry = NewEntry(companyId, input.Year, closeDate, closeNo, balanceDesc, OriginClose + input.Year, JournalPeriod.Closing, fy.IsClosed);
        decimal assets = 0, liabilities = 0;
        // Each balance sheet account, including 428.000 and other class 4 accounts, is zeroed
        // against the closing balance account: debit balances are credited, credit balances are
        // debited.
        foreach (var (acc, amt) in bal.Where(k => IsBalanceSheetAccount(k.Key)).OrderBy(k => k.Key))
        {
            decimal a = Math.Abs(amt);
            if (amt > 0) // aktívny zostatok
            {
                Add(balanceEntry, cb, a, 0, Name(acc));
                Add(balanceEntry, acc, 0, a, Name(acc));
                assets += a;
            }
            else // pasívny zostatok
            {
                Add(balanceEntry, acc, a, 0, Name(acc));
                Add(balanceEntry, cb, 0, a, Name(acc));
                liabilities += a;
            }
        }

        /* výsledok hospodárenia sa z účtu 710 preúčtuje jedným zápisom oproti 702 */
        if (profit != 0)
        {
            // After the first entry the profit-and-loss account carries the year's result. This
            // pair zeroes it into the closing balance account. For example, a profit of 200 debits
            // 710 by 200 and credits 702 by 200.
            decimal net = Math.Abs(profit);
            if (profit > 0)  // zisk: 710 debetne, 702 kreditne
            {
                Add(balanceEntry, pl, net, 0, "Výsledok hospodárenia – zisk");
                Add(balanceEntry, cb, 0, net, "Výsledok hospodárenia – zisk");
            }
            else             // strata: 702 debetne, 710 kreditne
            {
                Add(balanceEntry, cb, net, 0, "Výsledok hospodárenia – strata");
                Add(balanceEntry, pl, 0, net, "Výsledok hospodárenia – strata");
            }
        }

        // zostatky, ktoré závierka neuzatvára (nie výsledkové ani súvahové účty)
        foreach (var (acc, _) in bal.Where(k => !IsResultAccount(k.Key) && !IsBalanceSheetAccount(k.Key) && k.Key != pl && k.Key != cb))
            warnings.Add($"Účet {acc} ({Name(acc)}) so zostatkom {bal[acc]:N2} € nie je súvahový ani výsledkový – závierka ho neuzatvára.");

        // Zero when 702 balances out. For example, assets 1000, liabilities 800 and profit 200
        // give 1000 - 800 - 200 = 0. Balances on accounts outside classes 0 to 6 only produce
        // warnings and are not posted.
        decimal diff = Money.R2(assets - liabilities - profit);
        if (diff != 0)
            warnings.Add($"Konečný účet súvahový {cb} nie je vyrovnaný o {diff:N2} € – aktíva, pasíva a výsledok hospodárenia nesedia. Skontrolujte modul Kontrola a zostatok účtu 701.");

        var creating = new List<JournalEntry>();
        // Only entries with lines are stored; the method still completes if either one is empty.
        if (resultEntry.Lines.Count > 0) { db.JournalEntries.Add(resultEntry); creating.Add(resultEntry); }
        if (balanceEntry.Lines.Count > 0) { db.JournalEntries.Add(balanceEntry); creating.Add(balanceEntry); }
        fy.YearEndClosedAt = DateTime.UtcNow;
        await db.SaveChangesAsync();

        // Falls back to the account number for accounts missing from the active chart.
        string Name(string acc) => accounts.TryGetValue(acc, out var a) ? a.Name : acc;
        return new
        {
            year = input.Year,
            entries = creating.Select(Brief).ToList(),
            profit,
            assets = Money.R2(assets),
            liabilities = Money.R2(liabilities),
            resultOfYear = profit,
            profitLossAccount = pl,
            closingBalanceAccount = cb,
            warnings,
            removed = old.Count,
        };
    }

    /// <summary>
    /// Reverses CloseAsync by deleting every entry tagged with the year's closing origin and
    /// clearing the timestamp, both in one save. A closed year or a locked closing entry stops it
    /// before anything changes.
    /// </summary>
    public static async Task CancelCloseAsync(AppDbContext db, ICompanyContext cc, int year)
    {
        var companyId = cc.RequireCompany();
        await CompanyEndpoints.RequireDoubleEntryAsync(db, companyId);
        var fy = await db.FiscalYears.FirstOrDefaultAsync(f => f.CompanyId == companyId && f.Year == year)
            ?? throw ApiException.NotFound("Účtovný rok");
        if (fy.IsClosed)
            throw ApiException.Conflict($"Účtovný rok {year} je uzavretý – závierku nemožno zrušiť.", "period_closed");
        await AccountingClosings.EnsureOpenAsync(db, fy.To);

        var old = await db.JournalEntries.Include(e => e.Lines).Where(e => e.Origin == OriginClose + year).ToListAsync();
        if (old.Any(e => e.IsLocked))
            throw ApiException.Conflict("Doklady závierky účtovníctva sú v uzamknutom období.", "period_closed");
        db.JournalEntries.RemoveRange(old);
        fy.YearEndClosedAt = null;
        await db.SaveChangesAsync();
    }

    /* otvorenie účtovných kníh ďalšieho roka podvojným zápisom: zostatky súvahových účtov sa preúčtujú
       oproti začiatočnému účtu súvahovému, výsledok hospodárenia oproti účtu 431 (bez závierky 710) */
    public static async Task<object> CarryOverAsync(AppDbContext db, ICompanyContext cc, CarryOverInput input)
    {
        var companyId = cc.RequireCompany();
        await CompanyEndpoints.RequireDoubleEntryAsync(db, companyId);

        var fy = await db.FiscalYears.FirstOrDefaultAsync(f => f.CompanyId == companyId && f.Year == input.Year)
            ?? throw ApiException.BadRequest($"Účtovný rok {input.Year} nie je založený.");
        // Next supplies the target year and its date range. These are used to create the next
        // fiscal year if it is missing; the new year is saved together with the first save inside
        // the transaction.
        var (toYear, from, to) = FiscalYears.Next(fy);
        var nextFy = await db.FiscalYears.FirstOrDefaultAsync(f => f.CompanyId == companyId && f.Year == toYear);
        if (nextFy == null)
        {
            nextFy = new FiscalYear { CompanyId = companyId, Year = toYear, From = from, To = to };
            db.FiscalYears.Add(nextFy);
        }
        if (nextFy.IsClosed)
            throw ApiException.Conflict($"Účtovný rok {toYear} je uzavretý – prechod nie je možný.", "period_closed");
        // The opening entry is dated on the next year's first day, so that date must be open.
        await AccountingClosings.EnsureOpenAsync(db, nextFy.From);

        var accounts = await db.Accounts.Where(a => a.IsActive).ToDictionaryAsync(a => a.Number);

        var opening = Pick(accounts, input.OpeningAccount, "701", "Začiatočný účet súvahový");
        var carryOrigin = OriginCarry + toYear;
        var closeOrigin = OriginClose + input.Year;
        // If closing entries exist, the result goes to the retained-earnings account (requested,
        // or the lowest 431). Otherwise it goes to the lowest 710 account, and the requested
        // result account is ignored.
        var hasClose = await db.JournalEntries.AnyAsync(e => e.Origin == closeOrigin);
        var retained = hasClose ? Pick(accounts, input.ResultAccount, "431", "Účet výsledku hospodárenia") : Pick(accounts, null, "710", "Účet ziskov a strát");
        var old = await db.JournalEntries.Include(e => e.Lines).Where(e => e.Origin == carryOrigin).ToListAsync();
        if (old.Any(e => e.IsLocked))
            throw ApiException.Conflict("Doklad predchádzajúceho prechodu je v uzamknutom období.");

        // Starts its own transaction only when none is active. A caller's transaction is neither
        // committed nor disposed here.
        IDbContextTransaction? tx = db.Database.CurrentTransaction == null ? await db.Database.BeginTransactionAsync() : null;
        try
        {
            // The deletion of the earlier carry-over runs inside the transaction. Any exception
            // before the commit therefore rolls it back when the transaction is disposed, together
            // with a newly added fiscal year.
            db.JournalEntries.RemoveRange(old);
            await db.SaveChangesAsync();

            var bal = await BalancesAsync(db, input.Year);
            var szcp = input.BySzcp ? await SzcpCodes.LoadAsync(db) : null;
            // Without dimension splitting, each account balance is wrapped in a key with null cost
            // centre, project and activity. Both paths then share the same loop.
            var szcpBal = input.BySzcp ? await SzcpBalancesAsync(db, input.Year) : bal.ToDictionary(k => new SzKey(k.Key, null, null, null), k => k.Value);

            // Joins the non-null texts the code table returns for the key's dimensions with " / ".
            // It returns an empty string when splitting is off.
            string SzcpText(SzKey k)
            {
                if (szcp == null) return "";
                var parts = new[] { szcp.CostCenter(k.Cc), szcp.Project(k.Proj), szcp.Activity(k.Act) };
                return string.Join(" / ", parts.Where(x => x != null));
            }

            var carryMap = new Dictionary<SzKey, decimal>();
            var redirects = new List<object>();
            // Checks the redirect targets using the unsplit balances. A balance sheet account that
            // carries a balance but is not active fails here, because its own number then becomes
            // the target and is not found.
            foreach (var (acc, amt) in bal.Where(k => IsBalanceSheetAccount(k.Key)))
            {
                string target = accounts.TryGetValue(acc, out var srcAcc) && !string.IsNullOrWhiteSpace(srcAcc.CarryOverAccount)
                    ? srcAcc.CarryOverAccount!.Trim()
                    : acc;
                if (!accounts.ContainsKey(target))
                    throw ApiException.BadRequest($"Účet {target} (prevod zostatku účtu {acc}) nie je v účtovom rozvrhu.");
                if (target != acc)
                    redirects.Add(new { from = acc, to = target, balance = Money.R2(amt) });
            }
            // Moves each split balance onto its target account while keeping its dimensions, so
            // redirected sources merge. For example, 311.100 at 50 and 311.200 at 30, both
            // redirected to 311.000, give 80 on 311.000.
            foreach (var (sk, amt) in szcpBal.Where(k => IsBalanceSheetAccount(k.Key.Account)))
            {
                string target = accounts.TryGetValue(sk.Account, out var src) && !string.IsNullOrWhiteSpace(src.CarryOverAccount)
                    ? src.CarryOverAccount!.Trim()
                    : sk.Account;
                var key = sk with { Account = target };
                carryMap[key] = carryMap.GetValueOrDefault(key) + amt;
            }
            // The result is credit minus debit over the result accounts, so a positive value is a
            // profit.
            var carryResult = Money.R2(bal.Where(k => IsResultAccount(k.Key)).Sum(k => -k.Value));

            var fromYear = input.Year;
            var carryDate = nextFy.From;
            var carryNo = await JournalNumbers.NextAsync(db, companyId, toYear);
            var e = NewEntry(companyId, toYear, carryDate, carryNo,
                $"Otvorenie účtovných kníh {toYear} – začiatočné zostatky (prechod z roku {fromYear})",
                carryOrigin, JournalPeriod.Opening, false);
            // The opening entry is booked in the target year, in the Opening period and unlocked.
            e.ExcludeFromSaldo = true; // doklad otvorenia kníh sa nezapočítava do salda

            var carryAccounts = new List<object>();
            // Sorting by account and then by dimension text keeps the line order stable between
            // reruns.
            foreach (var k in carryMap.OrderBy(x => x.Key.Account).ThenBy(x => SzcpText(x.Key)))
            {
                var (sk, amt) = k;
                // Merged balances can cancel out; a net below half a tenth of a cent gets no
                // lines.
                if (Math.Abs(amt) < 0.0005m) continue;
                string acc = sk.Account;
                string name = accounts.TryGetValue(acc, out var a) ? a.Name : acc;
                decimal amount = Money.R2(Math.Abs(amt));
                string szcpText = SzcpText(sk);
                string memo = szcpText is { Length: > 0 } ? $"{name} ({szcpText})" : name;
                // Each balance is posted against the opening account as a balanced pair. Only the
                // carried account's line keeps the dimensions; the opening account line has none.
                if (amt > 0)
                {
                    Add(e, acc, amount, 0, memo, sk);
                    Add(e, opening, 0, amount, memo);
                }
                else
                {
                    Add(e, opening, amount, 0, memo);
                    Add(e, acc, 0, amount, memo, sk);
                }
                carryAccounts.Add(new { account = acc, name, debit = amt > 0 ? amount : 0m, credit = amt < 0 ? amount : 0m, szcp = szcpText is { Length: > 0 } ? szcpText : null });
            }
            // A profit is debited to the opening account and credited to the retained account; a
            // loss is posted the other way round. For example, assets 1000 and liabilities 800
            // credit and debit the opening account, and a profit of 200 debits it, leaving a net
            // of 0.
            if (carryResult != 0)
            {
                decimal resultAmount = Math.Abs(carryResult);
                string resultMemo = carryResult > 0 ? $"Výsledok hospodárenia {fromYear} – zisk" : $"Výsledok hospodárenia {fromYear} – strata";
                if (carryResult > 0)
                {
                    Add(e, opening, resultAmount, 0, resultMemo);
                    Add(e, retained, 0, resultAmount, resultMemo);
                }
                else
                {
                    Add(e, retained, resultAmount, 0, resultMemo);
                    Add(e, opening, 0, resultAmount, resultMemo);
                }
                carryAccounts.Add(new { account = retained, name = accounts.TryGetValue(retained, out var ra) ? ra.Name : retained, debit = carryResult < 0 ? resultAmount : 0m, credit = carryResult > 0 ? resultAmount : 0m });
            }

            // Thrown inside the try, so the deletion and any new fiscal year roll back when the
            // method owns the transaction.
            if (e.Lines.Count == 0)
                throw ApiException.BadRequest($"Rok {fromYear} nemá žiadne zostatky na prevod do roku {toYear}.");

            // Net debit minus credit on the opening account; a nonzero value means the carried
            // balances do not match.
            var net = Money.R2(e.Lines.Where(l => l.AccountNumber == opening).Sum(l => l.Debit - l.Credit));
            var warnings = new List<string>();
            if (!hasClose)
                warnings.Add($"Závierka účtovníctva roku {fromYear} ešte nie je vytvorená – výsledok hospodárenia je prevedený na účet {retained}. Po vytvorení závierky prechod zopakujte, preúčtuje sa na účet 431.");
            if (net != 0)
                warnings.Add($"Začiatočný účet súvahový {opening} nie je vyrovnaný ({net:N2} €) – aktíva a pasíva roku {fromYear} nesedia, skontrolujte modul Kontrola.");

            var endOfYear = fy.To;
            // Invoices that are neither cancelled nor drafts and were issued by the year end count
            // as open. The open amount is the gross total minus payments dated by the year end,
            // converted to euros.
            var openDocs = await db.Documents.Include(d => d.Payments)
                .Where(d => (d.Type == DocumentType.IssuedInvoice || d.Type == DocumentType.ReceivedInvoice)
                    && d.Status != DocumentStatus.Cancelled && d.Status != DocumentStatus.Draft && d.IssueDate <= endOfYear).ToListAsync();
            decimal OpenAmount(Document d) => Money.ToEur(d.TotalGross - d.Payments.Where(p => p.Date <= endOfYear).Sum(p => p.Amount), d.Currency, d.ExchangeRate);
            object OpenTotal(DocumentType type)
            {
                // Amounts up to 0.004 are treated as fully paid and are not counted.
                var open = openDocs.Where(d => d.Type == type).Select(OpenAmount).Where(v => v > 0.004m).ToList();
                return new { count = open.Count, amount = Money.R2(open.Sum()) };
            }

            db.JournalEntries.Add(e);

            // The protocol is returned and also stored as JSON on the next fiscal year, where
            // StatusAsync reads it back.
            var protocol = new
            {
                fromYear,
                toYear,
                date = DateTime.UtcNow,
                entryId = e.Id,
                entry = e.Number,
                lines = e.Lines.Count,
                debitTotal = Money.R2(e.Lines.Sum(l => l.Debit)),
                creditTotal = Money.R2(e.Lines.Sum(l => l.Credit)),
                resultOfYear = carryResult,
                retainedAccount = retained,
                retainedAccountUsed = hasClose,
                openingAccount = opening,
                openingBalance = net,
                issuedOpen = OpenTotal(DocumentType.IssuedInvoice),
                receivedOpen = OpenTotal(DocumentType.ReceivedInvoice),
                accounts = carryAccounts,
                redirects,
                warnings,
                deletedOldEntries = old.Count,
                bySzcp = input.BySzcp,
            };
            nextFy.CarriedOverAt = DateTime.UtcNow;
            nextFy.CarryOverProtocol = JsonSerializer.Serialize(protocol);
            // The entry, the deletions, the new fiscal year and the protocol are saved in one call
            // and then committed, when the transaction is the method's own.
            await db.SaveChangesAsync();
            if (tx != null) await tx.CommitAsync();
            return protocol;
        }
        finally
        {
            // Disposing a transaction that was not committed rolls back everything saved inside
            // it.
            if (tx != null) await tx.DisposeAsync();
        }
    }

    /// <summary>
    /// A requested number is trimmed and must be an active account. Without one, the lowest
    /// matching key is taken. The error names the label and either the number or, when no account
    /// matched, the prefix.
    /// </summary>
    static string Pick(Dictionary<string, Account> accounts, string? requested, string prefix, string label)
    {
        var n = string.IsNullOrWhiteSpace(requested)
            ? accounts.Keys.Where(k => k.StartsWith(prefix)).OrderBy(k => k).FirstOrDefault()
            : requested.Trim();
        if (n == null || !accounts.ContainsKey(n))
            throw ApiException.BadRequest($"{label} {n ?? prefix} nie je v účtovom rozvrhu.");
        return n;
    }

    /// <summary>
    /// Builds a system entry whose search key comes from its description. Callers add the entry to
    /// the context only after lines have been added.
    /// </summary>
    static JournalEntry NewEntry(Guid companyId, int year, DateOnly date, int number, string description, string origin, JournalPeriod period, bool locked) => new()
    {
        CompanyId = companyId,
        FiscalYear = year,
        Date = date,
        Number = number,
        Description = description,
        IsSystem = true,
        Origin = origin,
        Period = period,
        IsLocked = locked,
        SearchKey = SearchText.Key(description),
    };

    /// <summary>
    /// Appends a line numbered from 1 in the order of the Add calls. Both amounts are rounded to
    /// two decimals, and the dimension ids are null when no key is given.
    /// </summary>
    static void Add(JournalEntry e, string account, decimal debit, decimal credit, string text, SzKey? sz = null) => e.Lines.Add(new()
    {
        JournalEntryId = e.Id,
        LineNo = e.Lines.Count + 1,
        AccountNumber = account,
        Debit = Money.R2(debit),
        Credit = Money.R2(credit),
        Text = text,
        CostCenterId = sz?.Cc,
        ProjectId = sz?.Proj,
        ActivityId = sz?.Act,
    });

    /* zostatky účtov v členení na stredisko, projekt a činnosť – pre prechod účtov rozúčtovaných v týchto dimenziách */
    public static async Task<Dictionary<SzKey, decimal>> SzcpBalancesAsync(AppDbContext db, int year)
    {
        // Falls back to the calendar year when no fiscal year is set up for that year.
        var fy = await FiscalYears.ByYearAsync(db, db.CurrentCompanyId, year);
        var from = fy?.From ?? new DateOnly(year, 1, 1);
        var asOf = fy?.To ?? new DateOnly(year, 12, 31);
        // When a balance start date exists, lines before it are excluded from the query.
        var balanceStart = await AccountingPeriods.BalanceStartAsync(db, year, from);
        // Closing-period entries are excluded, so closing postings do not zero the balances that
        // the carry-over splits by dimension.
        var q = from l in db.JournalLines
                join e in db.JournalEntries on l.JournalEntryId equals e.Id
                where e.Date <= asOf && e.Period != JournalPeriod.Closing
                select new
                {
                    l.AccountNumber,
                    l.Debit,
                    l.Credit,
                    l.CostCenterId,
                    l.ProjectId,
                    l.ActivityId,
                    e.Date,
                    e.Period,
                };
        if (balanceStart is { } s)
        {
            q = q.Where(x => x.Date >= s);
        }
        var lines = await q.ToListAsync();
        var bal = new Dictionary<SzKey, decimal>();
        decimal prior = 0;
        foreach (var l in lines)
        {
            // Same folding as in BalancesAsync: earlier results are summed and moved to 428.000
            // under a key with no dimensions.
            if (l.Date < from && IsResultAccount(l.AccountNumber))
                prior += l.Credit - l.Debit;
            else
            {
                var k = new SzKey(l.AccountNumber, l.CostCenterId, l.ProjectId, l.ActivityId);
                bal[k] = bal.GetValueOrDefault(k) + l.Debit - l.Credit;
            }
        }
        // výsledok hospodárenia minulých období
        if (prior != 0)
        {
            var k = new SzKey("428.000", null, null, null);
            bal[k] = bal.GetValueOrDefault(k) - prior;
        }
        foreach (var k in bal.Where(k => Math.Abs(k.Value) < 0.0005m).Select(k => k.Key).ToList())
            bal.Remove(k);
        return bal;
    }

    /// <summary>
    /// Summary used in responses; the total is the rounded sum of debits.
    /// </summary>
    static EntryBrief Brief(JournalEntry e) => new(e.Id, e.Number, e.Date, e.Description, e.Lines.Count, Money.R2(e.Lines.Sum(l => l.Debit)), e.IsLocked);
}
