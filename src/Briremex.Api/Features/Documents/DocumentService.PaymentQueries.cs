/*
 * Computes two payment-driven figures. The first is how much of each converted proforma has been
 * settled by offset payments tied to journal entries. The second is the VAT falling on payments
 * made within a date range on VAT-on-payment invoices. Each payment's share of the invoice gross
 * splits that invoice's VAT summary, and every amount is rounded with Money.R2.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

public partial class DocumentService
{
    /// <summary>
    /// Proformas that are not converted, or that have no matching offset payments, are absent from
    /// the returned dictionary.
    /// </summary>
    public static async Task<Dictionary<Guid, decimal>> AlreadySettledAmounts(
        IReadOnlyCollection<Guid> proformaIds, AppDbContext db)
    {
        var settledProformaIds = await db.Documents
            .Where(x => proformaIds.Contains(x.Id) && x.ConvertedToId != null)
            .Select(x => x.Id).ToListAsync();
        // With nothing converted, this returns early and skips the payment query.
        if (settledProformaIds.Count == 0) return new Dictionary<Guid, decimal>();

        var origins = settledProformaIds.Select(AdvanceSettlementOrigin).ToList();
        var rows = await db.DocumentPayments
            .Where(p => p.Method == PaymentMethod.Offset && p.JournalEntryId != null)
            .Join(db.JournalEntries.Where(e => e.Origin != null && origins.Contains(e.Origin!)),
                  p => p.JournalEntryId,
                  e => e.Id,
                  (p, e) => new { e.Origin, p.Amount })
            .ToListAsync();
        // Each origin text after the prefix is parsed as the proforma id, and multiple offset
        // payments for one proforma are summed.
        return rows
            .GroupBy(r => Guid.Parse(r.Origin!.Substring(AdvanceSettlementOriginPrefix.Length)))
            .ToDictionary(g => g.Key, g => Money.R2(g.Sum(r => r.Amount)));
    }

    public static async Task<List<AdvanceVatRow>> VatOnPaymentAsync(AppDbContext db, DateOnly from, DateOnly to, bool singleEntry)
    {
        var docs = await VatClosingEndpoints.InReturn(db.Documents
            .Include(d => d.Items)
            .Include(d => d.Payments)
            .Where(d => d.VatOnPayment && d.Type == DocumentType.Invoice
                        && !d.IsOpeningItem && !d.VatNotApplied
                        && d.TotalGross != 0
                        && d.Payments.Any(p => p.Date >= from && p.Date <= to)), singleEntry)
            .ToListAsync();

        var rows = new List<AdvanceVatRow>();
        foreach (var d in docs)
        {
            // Zero-rate VAT lines are excluded, so they produce no rows.
            var vat = DocumentMapping.VatSummary(d).Where(v => v.Rate > 0).ToList();
            foreach (var p in d.Payments.Where(p => p.Date >= from && p.Date <= to).OrderBy(p => p.Date))
            {
                // The TotalGross != 0 filter prevents division by zero. Example: paying 50 on a
                // 200 gross invoice gives 0.25, so a VAT of 40 yields 10 before EUR conversion and
                // rounding.
                var share = p.Amount / d.TotalGross;
                foreach (var v in vat)
                {
                    var vatEur = Money.R2(Money.ToEur(v.Vat, d.Currency, d.ExchangeRate) * share);
                    var netEur = Money.R2(Money.ToEur(v.Net, d.Currency, d.ExchangeRate) * share);
                    // This drops shares that round to zero in both net and VAT.
                    if (vatEur == 0 && netEur == 0) continue;
                    rows.Add(new AdvanceVatRow(d.Id, d.Number, d.Type, true, d.PartnerName, d.PartnerIcDph,
                        p.Date, v.VatRateCode, v.Rate, netEur, vatEur));
                }
            }
        }
        return rows.OrderBy(r => r.Date).ThenBy(r => r.DocumentNumber).ToList();
    }
}
