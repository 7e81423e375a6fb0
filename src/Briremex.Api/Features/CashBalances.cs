using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Hotovostné konto 211 môže viesť viac pokladníc (index konta). Pre každú aktívnu
/// pokladňu poskytne zostatok v eurách, pri cudzej mene aj zostatok v mene pokladne
/// a pomer tohto zostatku k zostatku v eurách.
/// </summary>
public static class CashBalances
{
    public static async Task<List<CashBalanceRow>> ForDashboardAsync(
        AppDbContext db, DateOnly asOf, IReadOnlyList<LedgerLine>? ledger = null)
    {
        // Ak zoznam riadkov nedostaneme, načítame zostatkové riadky k dátumu asOf.
        ledger ??= await AccountingPeriods.BalanceLinesAsync(db, asOf);
        var lines = ledger.Where(l => l.AccountNumber.StartsWith("211")).ToList();
        var names = await db.Accounts.Where(a => a.Number.StartsWith("211"))
            .ToDictionaryAsync(a => a.Number, a => a.Name);

        // The default register comes first, the rest by code.
        var registers = await db.CashRegisters.Where(c => c.IsActive)
            .OrderByDescending(c => c.IsDefault).ThenBy(c => c.Code)
            .ToListAsync();

        var rows = new List<CashBalanceRow>();
        foreach (var c in registers)
        {
            var eur = AccountBalance(c.AccountNumber);
            decimal? foreignBalance = null;
            decimal? rate = null;
            if (c.Currency != "EUR")
            {
                foreignBalance = await CashValuations.ForeignBalanceAsync(db, c.Id, asOf);
                // Units of register currency per euro, rounded to 4 places (1000 foreign / 40.00
                // EUR = 25.0000); null when either balance is zero or negative, which also avoids
                // dividing by zero.
                rate = foreignBalance > 0 && eur > 0
                    ? Math.Round(foreignBalance.Value / eur, 4)
                    : null;
            }
            rows.Add(new CashBalanceRow(
                c.Id,
                string.IsNullOrWhiteSpace(c.Name) ? c.Code : c.Name,
                c.Code, c.AccountNumber, c.Currency, eur,
                foreignBalance, rate,
                c.Currency == "EUR" ? null : c.Valuation));
        }
        // Konto 211 z knihy, ku ktorému v registri nie je pokladňa — inak by zmizlo
        // z rozpisu i zo súčtu.
        foreach (var acc in lines.Select(l => l.AccountNumber).Distinct().OrderBy(a => a)
                     .Where(acc => rows.All(r => r.Account != acc)))
        {
            // Accounts without a register are shown as EUR with no register id.
            rows.Add(new CashBalanceRow(null, names.GetValueOrDefault(acc) ?? "Pokladnica",
                null, acc, "EUR", AccountBalance(acc), null, null, null));
        }

        // Bez pokladníc aj bez pohybov: aspoň hlavná pokladňa z predpisov účtovania.
        if (rows.Count == 0)
        {
            // Falls back to "211.000" when no cash-receipt posting rule exists.
            var first = await db.PostingRules.Where(x => x.DocumentType == DocumentType.CashReceipt)
                .Select(x => (string?)x.CashAccount).FirstOrDefaultAsync() ?? "211.000";
            rows.Add(new CashBalanceRow(null, names.GetValueOrDefault(first) ?? "Pokladnica",
                null, first, "EUR", 0, null, null, null));
        }
        return rows;

        // Debit minus credit over lines of exactly this account, not the 211 prefix, passed
        // through Money.R2.
        decimal AccountBalance(string account) => Money.R2(lines.Where(l => l.AccountNumber == account)
            .Sum(l => l.Debit - l.Credit));
    }
}
