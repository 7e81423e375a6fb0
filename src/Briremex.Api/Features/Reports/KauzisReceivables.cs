using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Reports;

/// <summary>
/// Pohľadávkové riziko KAUZIS: match z feed-u voči našim vystaveným faktúram podľa IČO odberateľa.
/// Bez faktúr v rozsahu nie sú k čomu match-núť — chýbajúci obrys je preto zložkou
/// <c>Complete</c> reportu a volajúci to musí povedať.
/// </summary>
public static class KauzisReceivables
{
    /// <summary>
    /// Builds the exposure report at asOf from feed events and the company's unpaid issued
    /// invoices.
    /// </summary>
    public static async Task<KauzisExposureReport> MatchAsync(AppDbContext db, Guid companyId,
        DateOnly asOf, KauzisFeedSnapshot? snapshot, CancellationToken ct)
    {
        // Feed KAUZIS nie je dostupný: prázdny, neúplný report.
        if (snapshot is null)
            return new KauzisExposureReport(DateOnly.FromDateTime(DateTime.UtcNow).AddDays(-6), null, false, []);
        // An event counts only if both its date and its detection date are on or before asOf.
        var byIco = snapshot.Events.Where(e => e.Date <= asOf && e.Detected <= asOf)
            .ToLookup(e => e.Ico);
        var icos = byIco.Select(g => g.Key).ToArray();
        var partners = new List<KauzisPartnerExposure>();

        // Kandidáti: vystavené faktúry toho IČO nepreplatené do asOf.
        var candidates = await db.Documents.Where(d => d.CompanyId == companyId
                && d.Type == DocumentType.Invoice && d.Status != DocumentStatus.Cancelled
                && icos.Contains(d.PartnerIco)
                && d.IssueDate <= asOf)
            .Select(d => new { Document = d, Ico = d.PartnerIco, d.Number,
                Paid = d.Payments.Where(p => p.Date <= asOf).Select(p => p.Amount).ToList() })
            .ToListAsync(ct);
        // Grouped once so each ICO's invoices are looked up without another query.
        var invoicesByIco = candidates.ToLookup(x => x.Ico);

        foreach (var ico in icos)
        {
            // First() cannot fail because every key comes from a non-empty group. Ties on Date go
            // to the highest Id.
            var latest = byIco[ico].OrderByDescending(e => e.Date).ThenByDescending(e => e.Id).First();
            var invoices = new List<KauzisExposedInvoice>();
            foreach (var x in invoicesByIco[ico])
            {
                // Outstanding is in the invoice currency. Only payments dated on or before asOf
                // reduce it.
                var outstanding = x.Document.TotalGross - x.Paid.Sum();
                // Fully paid and overpaid invoices carry no exposure.
                if (outstanding <= 0)
                {
                    continue;
                }
                invoices.Add(new KauzisExposedInvoice(x.Document.Id, x.Number, x.Document.Currency, outstanding,
                    Money.ToEur(outstanding, x.Document.Currency, x.Document.ExchangeRate)));
            }
            // A partner with feed events but no open invoices is left out of the report.
            if (invoices.Count == 0) continue;
            partners.Add(new KauzisPartnerExposure(
                ico, latest.Label, byIco[ico].OrderBy(e => e.Date).ThenBy(e => e.Id).ToList(), invoices, invoices.Sum(d => d.OutstandingEur)));
        }
        // Even a complete feed yields an incomplete report when no candidate invoice was found at
        // all, since nothing could be matched.
        return new KauzisExposureReport(snapshot.From, snapshot.SourceAsOf,
            snapshot.Complete && candidates.Count > 0, partners.OrderByDescending(p => p.TotalEur).ToList());
    }
}
