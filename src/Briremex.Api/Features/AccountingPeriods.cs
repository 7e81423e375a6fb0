/*
 * Collects the journal lines that make up account balances as of a date. BalanceLinesAsync finds
 * the fiscal year holding the date, asks BalanceStartAsync where the latest opening entries begin,
 * then loads non-closing lines from there up to the date.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public record LedgerLine(string AccountNumber, decimal Debit, decimal Credit, DateOnly Date, JournalPeriod Period);

public static class AccountingPeriods
{
    /// Does this FY already have opening (Jan) entries? Each year is probed independently (handles gaps).
    public static Task<bool> HasOpeningEntriesAsync(AppDbContext db, int year)
    {
        return db.JournalEntries.AnyAsync(e => e.FiscalYear == year && e.Period == JournalPeriod.Opening);
    }

    public static async Task<DateOnly?> BalanceStartAsync(AppDbContext db, int fyYear, DateOnly fyStart)
    {
        // The nullable cast lets MaxAsync yield null instead of throwing when no year has opening
        // entries; with openings in 2022 and 2024 and fyYear 2025, this gives 2024.
        int? openingYear = await db.JournalEntries.Where(e => e.FiscalYear <= fyYear && e.Period == JournalPeriod.Opening).MaxAsync(e => (int?)e.FiscalYear);
        if (openingYear == null)
        {
            return null;
        }

        // An earlier opening year has its own start looked up, so balances run from that year's
        // opening.
        return openingYear == fyYear ? fyStart : (await FiscalYears.RangeForAsync(db, db.CurrentCompanyId, openingYear.Value)).From;
    }

    public static async Task<List<LedgerLine>> BalanceLinesAsync(AppDbContext db, DateOnly asOf)
    {
        var (fyYear, fyStart, _) = await FiscalYears.RangeForDateAsync(db, db.CurrentCompanyId, asOf);
        DateOnly? s = await BalanceStartAsync(db, fyYear, fyStart);
        var q = db.JournalLines.Join(db.JournalEntries, l => l.JournalEntryId, e => e.Id, (l, e) => new { l.AccountNumber, l.Debit, l.Credit, e.Date, e.Period })
            .Where(x => x.Date <= asOf && x.Period != JournalPeriod.Closing);
        // With no opening year found, no lower bound is applied and all history up to asOf counts.
        if (s != null)
        {
            DateOnly start = s.Value;
            q = q.Where(x => x.Date >= start);
        }

        // Rows are loaded first, then wrapped as LedgerLine in memory.
        return (await q.ToListAsync()).Select(x => new LedgerLine(x.AccountNumber, x.Debit, x.Credit, x.Date, x.Period)).ToList();
    }
}

public record YearEndCloseInput(int Year, string? ProfitLossAccount = null, string? ClosingBalanceAccount = null);
