using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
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
        Guid? warehouseId = null,
        bool includeSettled = false,
        int? overdueDays = null)
    {
        // Load the snapshot upfront (two queries, no per-document loads): the per-document
        // math stays in memory over the same bulk loads.
        var postingRules = await db.PostingRules.ToDictionaryAsync(r => r.DocumentType);

        // Any side other than "receivables" or "payables", including null, selects all four
        // document types.
        var types = side switch
        {
            "receivables" => [DocumentType.IssuedInvoice, DocumentType.IssuedCreditNote],
            "payables" => [DocumentType.ReceivedInvoice, DocumentType.ReceivedCreditNote],
            _ => new[]
            {
                DocumentType.IssuedInvoice, DocumentType.ReceivedInvoice,
                DocumentType.IssuedCreditNote, DocumentType.ReceivedCreditNote,
            },
        };

        // Drafts, cancelled documents and documents issued after asOf are excluded.
        var queryable = db.Documents.Include(d => d.Payments).Include(d => d.Partner)
            .Where(d => d.Status != DocumentStatus.Draft && d.Status != DocumentStatus.Cancelled
                        && d.IssueDate <= asOf && types.Contains(d.Type));
        if (partnerId is { } pid) queryable = queryable.Where(d => d.PartnerId == pid);
        // Keeps documents with at least one stock movement in the given warehouse.
        if (warehouseId is { } wid)
            queryable = queryable.Where(d => db.StockMovements.Any(m => m.DocumentId == d.Id && m.WarehouseId == wid));
        var docs = await queryable.ToListAsync();

        // With overdueDays = 30, only documents due on or before asOf minus 30 days remain.
        DateOnly? pastDue = overdueDays is { } od ? asOf.AddDays(-od) : null;

        var rows = new List<SaldoItemRow>(docs.Count);
        foreach (var d in docs)
        {
            var receivable = d.Type is DocumentType.IssuedInvoice or DocumentType.IssuedCreditNote;
            // The rate is taken at asOf, so EUR amounts in older rows follow the report date.
            var rate = DocumentService.EffectiveRate(d, asOf);

            // How much of the document has been paid by asOf (summed rows — deleted rows don't exist).
            var payments = d.Payments.Where(p => p.Date <= asOf).OrderBy(p => p.Date).ToList();
            var paid = payments.Sum(p => p.Amount);
            // Payments with their own AmountEur keep it; the others are converted at the report
            // rate.
            var paidEur = payments.Sum(p => p.AmountEur ?? Money.ToEur(p.Amount, d.Currency, rate));
            var totalEur = Money.R2(Money.ToEur(d.TotalGross, d.Currency, rate));
            var rule = postingRules.GetValueOrDefault(d.Type);
            // The default accounts 311 and 321 apply when the type has no posting rule or the
            // rule's account is empty.
            var account = receivable
                ? (string.IsNullOrEmpty(rule?.ReceivableAccount) ? "311" : rule.ReceivableAccount)
                : (string.IsNullOrEmpty(rule?.PayableAccount) ? "321" : rule.PayableAccount);
            // In document currency; negative when the document is overpaid.
            var outstanding = d.TotalGross - paid;
            // Zero without a due date or before it passes. Example: due on the 10th with asOf on
            // the 25th gives 15.
            var daysOverdue = d.DueDate != null && d.DueDate < asOf ? asOf.DayNumber - d.DueDate.Value.DayNumber : 0;

            // Settled allows half a cent of rounding either way, so -0.004 counts as settled.
            var row = new SaldoItemRow(
                d.Id, d.Number, d.Type, receivable ? "receivables" : "payables", account,
                d.PartnerId, d.PartnerName, d.VariableSymbol,
                // Issue date of the document.
                d.IssueDate, d.DueDate,
                d.Currency, rate, d.TotalGross, paid, outstanding,
                totalEur, Money.R2(paidEur), Money.R2(totalEur - paidEur),
                daysOverdue, Math.Abs(outstanding) <= 0.005m, d.IsOpeningItem,
                payments
                    .Select(p => new SaldoPaymentRow(
                        p.Id, p.Date, p.Amount,
                        p.AmountEur ?? Money.ToEur(p.Amount, d.Currency, rate),
                        p.Method, p.BankStatementNumber, p.JournalEntryId, p.FxDifference))
                    .ToList())
            {
                PartnerIco = d.PartnerIco ?? d.Partner?.Ico,
            };

            if (!includeSettled && row.Settled) continue;
            // With an overdue filter, rows without a due date are never included.
            if (pastDue is not null && row.DueDate is null) continue;
            if (pastDue is not null && row.DueDate > pastDue) continue;

            rows.Add(row);
        }

        var recv = rows.Where(r => r.Side == "receivables");
        var pay = rows.Where(r => r.Side == "payables");
        // The first total is in the group's own currency and only means something inside that
        // currency. The second is the signed EUR total.
        var byCurrency = rows.GroupBy(r => r.Currency)
            .OrderBy(g => g.Key)
            .Select(g => new SaldoCurrencyTotal(
                g.Key,
                Money.R2(g.Sum(r => r.Type switch
                {
                    DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote => -r.Outstanding,
                    _ => r.Outstanding,
                })),
                Money.R2(g.Sum(SignedOutstanding)),
                g.Count()))
            .ToList();

        // Credit notes are subtracted, so a 100 EUR invoice and a 30 EUR credit note give 70 EUR.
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
        DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote => -r.OutstandingEur,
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
