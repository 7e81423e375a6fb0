using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Reports;

/// <summary>
/// Subledger analysis — every invoice/order with its total and outstanding
/// (residual) amount at a date, optionally filtered: a single partner, an overdue threshold
/// (<c>days past due</c>), or fully settled documents. Also returns totals by listing
/// currency and side, which is what makes multi-currency amounts readable.
///
/// Outstanding is derived from the immutable payment ledger (SUM of payment rows on or before
/// <c>asOf</c>); deleted payment rows do not exist, so nothing filters on a deleted flag.
/// Payments recorded in a foreign currency carry their own EUR equivalent
/// (<c>DocumentPayment.AmountEur</c>); older rows fall back to the rate of the report.
/// </summary>
public static class SaldoItems
{
    /// <summary>
    /// Loads the documents the analysis needs (optionally filtered by partner) and reports
    /// each one's total, paid, and outstanding amount at <paramref name="asOf"/>, optionally
    /// filtered by overdue threshold and settlement. Document type determines side: receivables
    /// for ISSUED_INVOICE / ORDER_ISSUED, payables for RECEIPT / ORDER_RECEIVED.
    /// </summary>
    public static async Task<SaldoItemsResult> ComputeAsync(
        AppDbContext db,
        DateOnly asOf,
        string? side = null,
        Guid? partnerId = null,
        int? overdueDays = null,
        bool includeSettled = false)
    {
        // Load the snapshot upfront (three queries, no per-document loads): the per-document
        // math stays in memory over the same bulk loads.
        var sa = await SaldoAccounts.LoadAsync(db, asOf);
        var postingRules = await db.PostingRules.ToDictionaryAsync(r => r.DocumentType);

        var types = side switch
        {
            "receivables" => [DocumentType.ISSUED_INVOICE, DocumentType.ORDER_ISSUED],
            "payables" => [DocumentType.RECEIPT, DocumentType.ORDER_RECEIVED],
            _ => new[]
            {
                DocumentType.ISSUED_INVOICE, DocumentType.RECEIPT,
                DocumentType.ORDER_ISSUED, DocumentType.ORDER_RECEIVED,
            },
        };

        var queryable = db.Documents.Include(d => d.Payments)
            .Where(d => !d.IsDeleted && d.Date <= asOf && types.Contains(d.DocumentType));
        if (partnerId is { } pid) queryable = queryable.Where(d => d.PartnerId == pid);
        var docs = await queryable.ToListAsync();

        DateOnly? pastDue = overdueDays is { } od ? asOf.AddDays(-od) : null;

        var rows = new List<SaldoItemRow>(docs.Count);
        foreach (var d in docs)
        {
            var c = sa.GetDocCurrency(d);
            var rate = sa.Rate;

            // How much of the document has been paid by asOf (summed rows — deleted rows don't exist).
            var payments = d.Payments.Where(p => p.Date <= asOf).OrderBy(p => p.Date).ToList();
            var paid = payments.Sum(p => p.Amount);
            var paidEur = payments.Sum(p => p.AmountEur ?? Money.ToEur(p.Amount, d.Currency, rate));

            // Home-currency totals pass through untouched. Foreign-currency totals are re-derived
            // from the document lines, so a later lines-only edit is reflected even while the
            // header totals are stale until the next full header save.
            var totalEur = d.TotalAmountEur;
            if (c != sa.Home)
            {
                var parsed = DocumentReadService.ParseLines(d.LinesSnapshot);
                var sale = d.DocumentType is DocumentType.ISSUED_INVOICE or DocumentType.RECEIPT;
                var postingRule = sale && postingRules.TryGetValue(d.DocumentType, out var loadedPostingRule)
                    ? loadedPostingRule
                    : null;
                totalEur = 0m;
                foreach (var l in parsed)
                    totalEur += postingRule is null
                        ? GoodsDocumentWriter.NetValueEurRounded(l, c, rate, sale)
                        : GoodsDocumentWriter.NetValueEurRounded(l, c, rate, sale, postingRule, d.Date);
                totalEur = Money.R2(totalEur);
            }

            var row = new SaldoItemRow
            {
                Id = d.Id,
                PartnerId = d.PartnerId,
                PartnerName = d.PartnerNameSnapshot,
                DocumentNumber = d.Number,
                // Issue date of the document.
                DocumentDate = d.Date,
                Type = d.DocumentType,
                Currency = d.Currency,
                Total = d.TotalAmount,
                Paid = paid,
                Outstanding = d.TotalAmount - paid,
                ExchangeRate = d.ExchangeRate,
                DocumentDiscountPercent = d.DocumentDiscountPercent,
                RoundingMethod = d.RoundingMethod,
                TotalAmountEur = totalEur,
                PaidEur = paidEur,
                OutstandingEur = totalEur - paidEur,
                DueDate = d.DueDate,
                Status = d.Status,
                Lines = DocumentReadService.Parse(d.LinesSnapshot),
                DaysPastDue = d.DueDate != null && d.DueDate < asOf ? asOf.DayNumber - d.DueDate.Value.DayNumber : null,
            };

            if (!includeSettled && row.Outstanding <= 0.005m) continue;
            if (pastDue is not null && row.DueDate is null) continue;
            if (pastDue is not null && row.DueDate > pastDue) continue;

            row.Payments = payments
                .Select(p => new SaldoPaymentRow(
                    p.Id, p.Date, p.Amount,
                    p.AmountEur ?? Money.ToEur(p.Amount, d.Currency, rate),
                    p.Method, p.BankStatementNumber, p.JournalEntryId, p.FxDifference))
                .ToList();

            rows.Add(row);
        }

        var recv = rows.Where(r => r.Side == "receivables");
        var pay = rows.Where(r => r.Side == "payables");
        var byCurrency = rows.GroupBy(r => r.Currency)
            .OrderBy(g => g.Key)
            .Select(g => new SaldoCurrencyTotal(
                g.Key,
                Money.R2(g.Sum(r => r.Type switch
                {
                    DocumentType.ISSUED_CREDIT_NOTE or DocumentType.RECEIVED_CREDIT_NOTE => -r.Outstanding,
                    _ => r.Outstanding,
                })),
                Money.R2(g.Sum(SignedOutstanding)),
                g.Count()))
            .ToList();

        var receivablesEur = Money.R2(recv.Sum(SignedOutstanding));
        var payablesEur = Money.R2(pay.Sum(SignedOutstanding));

        return new SaldoItemsResult(
            asOf, side, overdueDays, includeSettled, rows,
            ReceivablesEur: receivablesEur,
            PayablesEur: payablesEur,
            BalanceEur: Money.R2(receivablesEur - payablesEur),
            ByCurrency: byCurrency);
    }

    /// <summary>
    /// Net EUR a row contributes to the balance formulas: credit notes count negatively
    /// (they *reduce* what you owe the partner / are owed by them).
    /// </summary>
    internal static decimal SignedOutstanding(SaldoItemRow r) => r.Type switch
    {
        DocumentType.ISSUED_CREDIT_NOTE or DocumentType.RECEIVED_CREDIT_NOTE => -r.OutstandingEur,
        _ => r.OutstandingEur,
    };
}

public sealed record SaldoItemsResult(
    DateOnly AsOf,
    string? Side,
    int? OverdueDays,
    bool IncludeSettled,
    List<SaldoItemRow> Rows,
    // Sum of the receivable rows' OutstandingEur, credit notes deducted.
    decimal ReceivablesEur,
    // Sum of the payable rows' OutstandingEur, credit notes deducted.
    decimal PayablesEur,
    // ReceivablesEur − PayablesEur — positive = the company is a net creditor in aggregate.
    decimal BalanceEur,
    // Per-currency breakdown of the outstanding amounts.
    List<SaldoCurrencyTotal> ByCurrency);
