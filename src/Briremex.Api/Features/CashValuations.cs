/*
 * Works out the foreign-currency balance of a cash register and the exchange rate to book on a
 * cash expense. RateForExpenseAsync replays earlier receipts as lots in date order and passes each
 * earlier expense to Consume, which removes stock by FIFO or weighted average. EurValue then
 * prices the new expense against the lots that remain. The lot list is local to each call.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Wartościowanie kasy walutowej. Rozchody kasowe wyceniane są kursem rozchodzonych walut.
/// Metoda: FIFO lub WAC (przeciętny ważony kurs).
/// </summary>
public static class CashValuations
{
    /// <summary>
    /// Units of currency taken in at one rate; Amount divided by Rate gives the EUR value.
    /// </summary>
    private record Lot(decimal Amount, decimal Rate);

    /// <summary>
    /// Receipts add and expenses subtract; drafts, cancelled documents and anything dated after
    /// asOf are left out.
    /// </summary>
    public static async Task<decimal> ForeignBalanceAsync(AppDbContext db, Guid registerId, DateOnly asOf) =>
        Money.R2(await db.Documents
            .Where(d => d.CashRegisterId == registerId
                && (d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense)
                && d.Status != DocumentStatus.Cancelled && d.Status != DocumentStatus.Draft
                && d.IssueDate <= asOf)
            .SumAsync(d => d.Type == DocumentType.CashReceipt ? d.TotalGross : -d.TotalGross));

    /// <summary>Kurs do zastosowania na zaksięgowaniu rozchodu — odtwarza rozchodzone partie.
    /// Saldo sprzed przewalutowania kasy (<see cref="CashRegister.RevaluedAt"/>) wchodzi jako jedna partia
    /// z kursem przewalutowania.</summary>
    public static async Task<decimal> RateForExpenseAsync(AppDbContext db, CashRegister reg, Document expense)
    {
        // Takes only documents strictly before the expense: an earlier date, or the same date with
        // an earlier CreatedAt. The expense itself is excluded, so it never consumes its own
        // stock. The ordering is the replay order that FIFO relies on.
        var docs = await db.Documents.AsNoTracking()
            .Where(d => d.CashRegisterId == reg.Id && d.Id != expense.Id
                && (d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense)
                && d.Status != DocumentStatus.Cancelled && d.Status != DocumentStatus.Draft
                && (d.IssueDate < expense.IssueDate || (d.IssueDate == expense.IssueDate && d.CreatedAt < expense.CreatedAt)))
            .OrderBy(d => d.IssueDate).ThenBy(d => d.CreatedAt)
            .ToListAsync();
        var lots = new List<Lot>();
        // A revaluation is used only if it is dated strictly before the expense.
        var effectiveDate = reg.RevaluedAt is { } rv && rv < expense.IssueDate ? rv : (DateOnly?) null;
        if (effectiveDate is { } rvd && reg.RevaluedRate is > 0)
        {
            // The net balance up to the revaluation becomes one lot at the revalued rate, or no
            // lot if it is not positive.
            var reval = Money.R2(docs.Where(d => d.IssueDate <= rvd).Sum(d => d.Type == DocumentType.CashReceipt ? d.TotalGross : -d.TotalGross));
            if (reval > 0) lots.Add(new Lot(reval, reg.RevaluedRate.Value));
            docs = docs.Where(d => d.IssueDate > rvd).ToList();
        }
        foreach (var d in docs)
        {
            // Receipts with a zero amount or zero rate add no lot, which keeps the later divisions
            // by Rate defined.
            if (d.Type == DocumentType.CashReceipt) { if (d.TotalGross > 0 && d.ExchangeRate > 0) lots.Add(new Lot(d.TotalGross, d.ExchangeRate)); }
            else Consume(lots, d.TotalGross, reg.Valuation);
        }
        var amount = expense.TotalGross;
        // With nothing to value, the expense keeps its own rate, or 1 if it has none.
        if (amount <= 0 || lots.Sum(l => l.Amount) <= 0) return expense.ExchangeRate > 0 ? expense.ExchangeRate : 1;
        var eurVal = EurValue(lots, amount, reg.Valuation);
        return eurVal <= 0 ? expense.ExchangeRate : Math.Round(amount / eurVal, 6, MidpointRounding.AwayFromZero);
    }

    /// <summary>Bieżąca wartość (w EUR) pozostałych partii — przy WAC wartość uśredniona w proporcji ilości.</summary>
    private static decimal EurValue(List<Lot> lots, decimal amount, CashValuation method)
    {
        var total = lots.Sum(l => l.Amount);
        if (method == CashValuation.WeightedAverage)
            return lots.Sum(l => l.Amount / l.Rate) / total * Math.Min(amount, total)
                + (amount > total ? (amount - total) / lots[^1].Rate : 0);
        // FIFO prices the oldest lots first: an expense of 150 against the same lots gives
        // 100/4+50/5=35 EUR.
        var eur = 0m; var left = amount;
        foreach (var l in lots)
        {
            if (left <= 0) break;
            var take = Math.Min(left, l.Amount);
            eur += take / l.Rate;
            left -= take;
        }
        if (left > 0) eur += left / lots[^1].Rate;
        return eur;
    }

    /// <summary>
    /// Changes the list in place. Weighted average merges everything into one lot at the average
    /// rate, so consuming 50 from the lots above leaves 150 at 200/45. Overdrawing empties the
    /// list.
    /// </summary>
    private static void Consume(List<Lot> lots, decimal amount, CashValuation method)
    {
        if (method == CashValuation.WeightedAverage)
        {
            var total = lots.Sum(l => l.Amount);
            if (total <= 0) { lots.Clear(); return; }
            var avg = total / lots.Sum(l => l.Amount / l.Rate);
            var remain = Math.Max(0, total - amount);
            lots.Clear();
            if (remain > 0) lots.Add(new Lot(remain, avg));
            return;
        }
        var left = amount;
        while (left > 0 && lots.Count > 0)
        {
            var take = Math.Min(left, lots[0].Amount);
            left -= take;
            if (take >= lots[0].Amount) lots.RemoveAt(0);
            else lots[0] = lots[0] with { Amount = lots[0].Amount - take };
        }
    }
}
