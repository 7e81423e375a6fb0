using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Reports;

/// <summary>
/// Pohľadávkové riziko KAUZIS: match z feed-u voči našim vystaveným faktúram podľa IČO odberateľa.
/// Bez faktúr v rozsahu nie sú k čomu match-núť — chýbajúci obrys je preto zložkou
/// <c>Complete</c> reportu a volajúci to musí povedať.
/// </summary>
public static class KauzisReceivables
{
    public static async Task<KauzisExposureReport> MatchAsync(AppDbContext db, Guid companyId,
        DateOnly asOf, KauzisFeedSnapshot snapshot, CancellationToken ct)
    {
        var byIco = snapshot.Events.Where(e => e.Date <= asOf && e.Detected <= asOf)
            .ToLookup(e => e.Ico);
        var icos = byIco.Select(g => g.Key).ToArray();
        var partners = new List<KauzisPartnerExposure>();

        // Kandidáti: vystavené faktúry toho IČO nepreplatené do asOf.
        var candidates = await db.Documents.Where(d => d.CompanyId == companyId
                && d.Type == DocumentType.Invoice && d.Status != DocumentStatus.Cancelled
                && icos.Contains(d.BuyerDetails.RegistrationNumber)
                && d.IssueDate <= asOf
                && (d.PaidDate == null || d.PaidDate > asOf))
            .Select(d => new { Document = d, Ico = d.BuyerDetails.RegistrationNumber, d.InvoiceNumber,
                Paid = d.Payments.Where(p => p.Date <= asOf).Select(p => p.AmountEur).ToList() })
            .ToListAsync(ct);
        var byIco2 = candidates.ToLookup(x => x.Ico);

        foreach (var ico in icos)
        {
            var latest = byIco[ico].OrderByDescending(e => e.Date).ThenByDescending(e => e.Id).First();
            var header = new List<KauzisExposedInvoice>();
            foreach (var x in byIco2[ico])
            {
                var outstanding = x.Document.TotalGross - x.Paid.Sum();
                if (outstanding <= 0)
                {
                    continue;
                }
                header.Add(new KauzisExposedInvoice(x.InvoiceNumber, x.Document.IssueDate,
                    x.Document.DueDate, x.Document.VariableSymbol, outstanding));
            }
            if (header.Count == 0) continue;
            partners.Add(new KauzisPartnerExposure(
                ico, latest.Name, header.Sum(d => d.OutstandingEur), header, latest.Date));
        }
        return new KauzisExposureReport(snapshot.From, snapshot.AsOf,
            candidates.Count > 0, partners.OrderByDescending(p => p.TotalEur).ToList());
    }
}
