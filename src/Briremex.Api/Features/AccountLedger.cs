/*
 * Builds an account's yearly ledger card and maintains one system journal entry per fiscal year
 * that holds mid-year opening balances, balanced against the first active 701 account.
 * MonthlyAsync reads posted lines of the account and its analytic subaccounts, skips closing
 * entries, and splits the rest into opening-period and normal monthly turnovers.
 * SetOpeningBalanceAsync rewrites the account's line in the opening entry, rebuilds the 701
 * counter line, renumbers the lines, saves, and returns MonthlyAsync's result so the caller gets
 * the updated card. StatementsAsync pairs the account's own statement rows with catalog defaults
 * and lists the selectable rows.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Closings;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Začiatočný stav účtu v priebehu roka a karta účtu: začiatočný stav, obraty a saldo po
/// jednotlivých mesiacoch a prepojenie účtu s riadkami súvahy a výkazu ziskov a strát.
/// </summary>
public static class AccountLedger
{
    /// <summary>Prefix pôvodu dokladu začiatočných stavov – rok dokladu.</summary>
    public const string OpeningOriginPrefix = "opening-balance:";

    /// <summary>Mesačný výpis účtu pre kartu účtu: začiatočný stav, obraty za mesiace a priebežné saldo.</summary>
    public static async Task<AccountBalancesResult> MonthlyAsync(AppDbContext db, Account account, FiscalYear fy)
    {
        // The number is matched exactly or as a prefix followed by a dot, so for 311 the line for
        // 311.1 is included but the line for 3110 is not.
        var number = account.Number;

        // Všetky obraty účtu (aj jeho analytických účtov) v danom roku okrem uzávierkových.
        var turnovers = await db.JournalLines
            .Join(db.JournalEntries,
                l => l.JournalEntryId,
                e => e.Id,
                (l, e) => new
                {
                    AccountNumber = l.AccountNumber,
                    l.Debit,
                    l.Credit,
                    e.Date,
                    e.Period,
                    e.FiscalYear,
                })
            .Where(x => (x.AccountNumber == number || x.AccountNumber.StartsWith(number + "."))
                && x.Date >= fy.From && x.Date <= fy.To
                && x.Period != JournalPeriod.Closing)
            .ToListAsync();

        // Začiatočný stav zaúčtovaný dokladom začiatočných stavov.
        var openingRows = turnovers
            .Where(x => x.Period == JournalPeriod.Opening)
            .ToList();
        // Only Opening-period lines go into the opening sums; Normal lines are counted per month
        // below, so no line is counted twice.
        var openingDebit = Money.R2(openingRows.Sum(x => x.Debit));
        var openingCredit = Money.R2(openingRows.Sum(x => x.Credit));

        // Súvahový účet bez začiatočného stavu preberá zostatok obratov pred začiatkom roka.
        var carried = 0m;
        // Balance-sheet classes 0 to 4 carry earlier turnovers only when the year has no
        // opening-document lines for the account, so a posted opening balance is never added on
        // top of a carried one.
        if (openingRows.Count == 0 && number[0] is >= '0' and <= '4')
        {
            // The returned start bounds how far back earlier turnovers are summed; when it is
            // null, all history before the year counts.
            var start = await AccountingPeriods.BalanceStartAsync(db, fy.Year, fy.From);
            var prior = await db.JournalLines
                .Join(db.JournalEntries,
                    l => l.JournalEntryId,
                    e => e.Id,
                    (l, e) => new { l.AccountNumber, l.Debit, l.Credit, e.Date, e.Period })
                .Where(x => (x.AccountNumber == number || x.AccountNumber.StartsWith(number + "."))
                    && x.Date < fy.From
                    && (start == null || x.Date >= start)
                    && x.Period != JournalPeriod.Closing)
                .ToListAsync();
            // The carried balance is net debit minus credit, for example debits of 500 and credits
            // of 200 before the year give 300.
            carried = Money.R2(prior.Sum(x => x.Debit - x.Credit));
        }

        // Mesačné obraty (bez začiatočných stavov).
        var months = new List<AccountMonthRow>();
        // The running balance starts from the net opening balance plus any carried balance, the
        // same value that is returned as the opening balance.
        var runningBalance = Money.R2(openingDebit - openingCredit + carried);
        // Each pass steps one month from fy.From and covers that date through the last day of its
        // calendar month.
        for (var month = fy.From; month <= fy.To; month = month.AddMonths(1))
        {
            var monthEnd = new DateOnly(month.Year, month.Month, DateTime.DaysInMonth(month.Year, month.Month));
            // Only Normal-period lines count toward months; closing lines were filtered out above
            // and opening lines are already in the start balance.
            var rows = turnovers
                .Where(x => x.Period == JournalPeriod.Normal && x.Date >= month && x.Date <= monthEnd)
                .ToList();
            var debit = Money.R2(rows.Sum(x => x.Debit));
            var credit = Money.R2(rows.Sum(x => x.Credit));
            // Example: a start balance of 1000, then monthly debits of 200 and credits of 50, give
            // 1150.
            runningBalance = Money.R2(runningBalance + debit - credit);
            months.Add(new AccountMonthRow($"{month:yyyy-MM}", debit, credit, runningBalance));
        }

        // Year totals are sums of the month rows, and the final flag reports whether the start
        // came from an opening document rather than from carried turnovers.
        return new AccountBalancesResult(
            fy.Year,
            fy.From,
            fy.To,
            openingDebit,
            openingCredit,
            Money.R2(openingDebit - openingCredit + carried),
            months,
            months.Sum(x => x.Debit),
            months.Sum(x => x.Credit),
            runningBalance,
            openingRows.Count > 0);
    }

    /// <summary>
    /// Založí, opraví alebo zruší začiatočný stav účtu v priebehu roka (interný doklad
    /// „začiatočné stavy účtov") – zadaný obrat (MD alebo D) sa na strane pripíše k účtu
    /// a vyrovná obratom na začiatočnom účte súvahovom (701).
    /// </summary>
    public static async Task<AccountBalancesResult> SetOpeningBalanceAsync(
        AppDbContext db, Guid companyId, Account account, FiscalYear fy, decimal debit, decimal credit)
    {
        if (fy.IsClosed)
        {
            throw ApiException.Conflict(
                $"Účtovný rok {FiscalYears.Label(fy)} je uzavretý.",
                "period_closed");
        }
        // The opening entry is dated fy.From, so the closing check is made at the year's first
        // day.
        await AccountingClosings.EnsureOpenAsync(db, fy.From);

        // Together with the next check, exactly one side is nonzero, or both are zero, which means
        // the balance is being removed.
        if (debit < 0 || credit < 0)
        {
            throw ApiException.BadRequest("Začiatočný stav zadajte kladným číslom na strane MD alebo D.");
        }
        if (debit != 0 && credit != 0)
        {
            throw ApiException.BadRequest("Začiatočný stav má iba jednu stranu – MD alebo D.");
        }
        if (account.Number[0] is not (>= '0' and <= '4'))
        {
            throw ApiException.BadRequest(
                "Začiatočný stav majú iba súvahové účty (triedy 0–4); náklady a výnosy predchádzajúcich mesiacov zaúčtujte interným dokladom.");
        }
        // The first active number starting with 701 is taken in sort order, so an analytic account
        // such as 701.1 can be the counter account.
        var opening = await db.Accounts
            .Where(a => a.IsActive && a.Number.StartsWith("701"))
            .OrderBy(a => a.Number)
            .Select(a => a.Number)
            .FirstOrDefaultAsync()
            ?? throw ApiException.BadRequest("Začiatočný účet súvahový 701 nie je v účtovom rozvrhu.");
        // The origin key identifies the one opening entry for the year, and the entry is looked up
        // by it.
        var origin = OpeningOriginPrefix + fy.Year;
        var entry = await db.JournalEntries
            .Include(x => x.Lines)
            .FirstOrDefaultAsync(x => x.Origin == origin);
        if (entry == null)
        {
            // A new entry gets the next journal number and the Opening period, so MonthlyAsync
            // reads its lines as opening balances.
            var number = await JournalNumbers.NextAsync(db, companyId, fy.Year);
            entry = new JournalEntry
            {
                CompanyId = companyId,
                FiscalYear = fy.Year,
                Date = fy.From,
                Number = number,
                Period = JournalPeriod.Opening,
                ExcludeFromSaldo = true,
                IsSystem = true,
                Origin = origin,
                Description = $"Začiatočné stavy účtov {FiscalYears.Label(fy)} (začiatok účtovania v priebehu roka)",
                SearchKey = SearchText.Key("Začiatočné stavy účtov"),
            };
            db.JournalEntries.Add(entry);
        }
        // Locking is checked for new and existing entries alike, before any line is changed.
        if (entry.IsLocked)
        {
            throw ApiException.Conflict("Doklad začiatočných stavov je v uzamknutom období.");
        }

        // Vlastné riadky sa prepíšu; protiúčet 701 sa dopočíta.
        var previous = entry.Lines
            .Where(l => l.AccountNumber == account.Number && l.AccountNumber != opening)
            .ToList();
        // Lines are removed from both the context and the loaded collection, so the balance sum
        // below no longer counts them.
        db.JournalLines.RemoveRange(previous);
        foreach (var lineToRemove in previous)
        {
            entry.Lines.Remove(lineToRemove);
        }
        // The 701 line is always dropped and rebuilt from the remaining lines, so it covers every
        // account in the entry, not only this one.
        var protiLine = entry.Lines.FirstOrDefault(l => l.AccountNumber == opening);
        if (protiLine != null)
        {
            db.JournalLines.Remove(protiLine);
            entry.Lines.Remove(protiLine);
        }
        // With both sides zero, the account's line is only removed.
        if (debit != 0 || credit != 0)
        {
            var line = new JournalLine
            {
                JournalEntryId = entry.Id,
                AccountNumber = account.Number,
                Debit = Money.R2(debit),
                Credit = Money.R2(credit),
                Text = $"Začiatočný stav {account.Number} {account.Name}",
            };
            entry.Lines.Add(line);
            db.JournalLines.Add(line);
        }
        // The counter line offsets the net of all other lines. For example, 1000 debit on one
        // account and 300 credit on another net to 700, so 701 gets a credit of 700.
        var counterBalance = Money.R2(entry.Lines.Sum(l => l.Debit - l.Credit));
        if (counterBalance != 0)
        {
            var line = new JournalLine
            {
                JournalEntryId = entry.Id,
                AccountNumber = opening,
                Debit = counterBalance < 0 ? -counterBalance : 0m,
                Credit = counterBalance > 0 ? counterBalance : 0m,
                Text = "Začiatočný účet súvahový",
            };
            entry.Lines.Add(line);
            db.JournalLines.Add(line);
        }
        var lineNo = 1;
        // Lines are renumbered from 1 in account-number order, with the 701 line placed last.
        foreach (var line in entry.Lines.OrderBy(l => l.AccountNumber == opening ? 1 : 0).ThenBy(l => l.AccountNumber))
        {
            line.LineNo = lineNo++;
        }
        // The entry becomes empty only when no account lines remain, since a 701 line is added
        // only for a nonzero net.
        if (entry.Lines.Count == 0)
        {
            // Zrušenie začiatočného stavu (MD aj D nulové) odstráni aj prázdny doklad.
            db.JournalEntries.Remove(entry);
        }
        await db.SaveChangesAsync();
        // The card is read again after saving, so it reflects the rewritten opening entry.
        return await MonthlyAsync(db, account, fy);
    }

    /// <summary>
    /// Položky súvahy a výkazu ziskov a strát (pre výber riadku prepojenia účtu s výkazom).
    /// Pre účet bez vlastného prepojenia sa vracia odporúčaný východiskový riadok.
    /// </summary>
    public static async Task<AccountStatementsResult> StatementsAsync(AppDbContext db, Account account)
    {
        // Saldo accounts are loaded because the default balance-sheet row depends on them.
        var saldoAccounts = await SaldoAccounts.LoadAsync(db);
        var recommendedBalance = StatementCatalog.DefaultBalance(account.Number, saldoAccounts);
        var recommendedIncome = StatementCatalog.DefaultIncome(account.Number);
        // Each current row falls back to the recommended one, and the recommendation is also
        // returned on its own so both can be shown; assets and liabilities form one option list.
        return new AccountStatementsResult(
            account.BalanceSheetRow ?? recommendedBalance?.Key,
            recommendedBalance?.Key,
            account.IncomeStatementRow ?? recommendedIncome?.Key,
            recommendedIncome?.Key,
            StatementCatalog.Assets.Concat(StatementCatalog.Liabilities)
                .Select(r => new AccountStatementOption(r.Key, r.Code, r.Label, r.Side)).ToList(),
            StatementCatalog.Income
                .Select(r => new AccountStatementOption(r.Key, r.Code, r.Label, r.Side)).ToList());
    }
}
