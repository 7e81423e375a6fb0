/*
 * Loads the item lines of Intrastat-relevant documents for one direction. Documents are matched by
 * tax date within an inclusive window, and drafts, cancelled documents and those excluded from
 * Intrastat are left out. Only partners that IsEuPartner accepts are kept, and each line is paired
 * with its full stock card entity.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using StockItem = Briremex.Api.Domain.StockItem;

namespace Briremex.Api.Features.Reports;

public static partial class Intrastat
{
    /// <summary>Riadky dokladov daného smeru s partnerom z EÚ v období (podľa dátumu DPH) – bez konceptov, stornovaných
    /// a dokladov vylúčených z Intrastatu; ku každému riadku jeho skladová karta, ak ju má.</summary>
    static async Task<List<Line>> LoadAsync(AppDbContext db, string direction, DateOnly from, DateOnly to)
    {
        // The direction is turned into the set of document types searched by the query below.
        var types = TypesOf(direction);
        var rows = await db.Documents.AsNoTracking()
            .Where(d => types.Contains(d.Type) && d.TaxDate >= from && d.TaxDate <= to
                        && !d.IntrastatExcluded
                        && d.Status != DocumentStatus.Draft && d.Status != DocumentStatus.Cancelled)
            .SelectMany(d => d.Items, (d, i) => new
            {
                d.Id, d.Number, d.Type, d.TaxDate, d.Currency, d.ExchangeRate, d.TotalGross,
                d.PartnerCountry, d.PartnerIcDph,
                d.IntrastatTransactionKind, d.IntrastatDeliveryTerms, d.IntrastatTransportMode,
                i.StockItemId, i.Quantity, i.Net,
            })
            .ToListAsync();
        // This filter runs in memory after the load, so the database returns lines for partners of
        // every country in the window.
        rows = rows.Where(r => IsEuPartner(r.PartnerCountry)).ToList();

        var cardIds = rows.Where(r => r.StockItemId != null).Select(r => r.StockItemId!.Value).Distinct().ToList();
        // Whole StockItem entities are loaded untracked and keyed by Id for the lookup below.
        var cards = await db.StockItems.AsNoTracking().Where(s => cardIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id);

        // A line with no card, or with a card id that was not found, gets a null card.
        return rows.Select(r => new Line(r.Id, r.Number, r.Type, r.TaxDate, r.Currency, r.ExchangeRate, r.TotalGross,
                r.PartnerCountry, r.PartnerIcDph, r.IntrastatTransactionKind, r.IntrastatDeliveryTerms, r.IntrastatTransportMode,
                r.StockItemId, r.StockItemId is { } id ? cards.GetValueOrDefault(id) : null, r.Quantity, r.Net))
            .ToList();
    }
}
