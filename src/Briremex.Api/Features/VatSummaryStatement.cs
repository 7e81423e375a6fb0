using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Summary statement: operations with partners from other member states (EU reverse charge).</summary>
public static class VatSummaryStatement
{
    // Country code of a partner, taken from the two-letter prefix of the VAT number.
    public static string? CountryOf(string? icDph)
    {
        // Null becomes empty, and spaces are stripped and case folded, so "de 123" yields "DE".
        // Length > 2 means a bare two-letter prefix with nothing after it yields null.
        var t = (icDph ?? "").Replace(" ", "").ToUpperInvariant();
        return t.Length > 2 && char.IsLetter(t[0]) && char.IsLetter(t[1]) ? t[..2] : null;
    }

    // VAT number prefixes of the EU member states (Greece also as EL, Northern Ireland as XI).
    public static readonly HashSet<string> EuCountries = new(StringComparer.OrdinalIgnoreCase)
    {"AT","BE","BG","HR","CY","CZ","DK","EE","FI","FR","DE","GR","EL","HU","IE","IT","LV","LT","LU","MT","NL","PL","PT","RO","SK","SI","ES","SE","XI"};

    public static async Task<SummaryStatement> ComputeAsync(AppDbContext db, DateOnly from, DateOnly to, string kind)
    {
        var status = await VatPolicy.OfAsync(db, db.CurrentCompanyId);
        VatPolicy.RequireSummaryStatement(status);
        var docs = await VatClosingEndpoints.VatDocuments(db.Documents.Include(d => d.Items), from, to, status.SingleEntry)
            .Where(d => (d.Type == DocumentType.IssuedInvoice || d.Type == DocumentType.CreditNote)
                        && d.PartnerIcDph != null && d.PartnerIcDph != "")
            .ToListAsync();
        // A statement row is classified by an item’s own treatment (snapshot or stock); hence load the linked cards.
        var stockIds = VatSumTypes.StockIdsForDefault(docs);
        var stock = stockIds.Count == 0 ? new Dictionary<Guid, StockItem>()
            : await db.StockItems.Where(s => stockIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id);
        // Per document line: a row counts only if the line’s effective treatment (snapshot or card) has a statement code –
        // so lines of the same document classify independently.
        var lines = new List<SummaryStatementDocument>();
        foreach (var d in docs)
        {
            var country = CountryOf(d.PartnerIcDph);
            // Only partners from other member states are reported. Domestic (SK), unknown and
            // non-EU prefixes are skipped.
            if (country == null || country == "SK" || !EuCountries.Contains(country)) continue;
            // This is normalized the same way as CountryOf, so "de 123" and "DE123" fall into one
            // row below.
            var ic = d.PartnerIcDph!.Replace(" ", "").ToUpperInvariant();
            var sign = d.Type == DocumentType.CreditNote ? -1m : 1m;  // credit note reduces the base
            // A stock card is passed only when the item links to one that was loaded. Items whose
            // effective treatment has no statement code are dropped.
            var classified = d.Items
                .Select(i => (i, svCode: VatSumTypes.EffectiveOf(d, i, i.StockItemId is { } sid && stock.TryGetValue(sid, out var s) ? s : null, status)?.SvCode))
                .Where(x => x.svCode != null);
            foreach (var byCode in classified.GroupBy(x => x.svCode!.Value))
            {
                // Net is summed per code before conversion and rounding, so each document and code
                // is rounded once. A credit note of 100 becomes −100.00.
                var amount = Money.R2(Money.ToEur(byCode.Sum(x => x.i.Net), d.Currency, d.ExchangeRate) * sign);
                // Lines that cancel out within one code leave no entry at all.
                if (amount != 0) lines.Add(new SummaryStatementDocument(d.Id, d.Number, d.Type,
                    d.VatApplyDate ?? d.TaxDate, d.PartnerName, country, ic, byCode.Key, amount));
            }
        }

        // The partner name comes from the first line in document order. The count is of distinct
        // documents, not lines.
        var rows = lines
            .GroupBy(d => new { d.Country, d.IcDph, d.Code })
            .Select(g => new SummaryStatementRow(g.Key.Country, g.Key.IcDph, g.First().PartnerName, g.Key.Code,
                Money.R2(g.Sum(x => x.Amount)), g.Select(x => x.DocumentId).Distinct().Count()))
            .OrderBy(r => r.Country).ThenBy(r => r.IcDph).ThenBy(r => r.Code)
            .ToList();
        var documents = lines.OrderBy(d => d.VatDate).ThenBy(d => d.Number).ToList();
        var total = Money.R2(rows.Sum(r => r.Amount));
        var result = new SummaryStatement(from, to, kind, rows, documents, total);

        // A “dodatočný” (supplementary) statement: compare it with the last cancelled one and its previously reported figures.
        if (kind != "dodatocny") return result;
        var prev = await VatSummaryClosings.LastCancelledAsync(db, from, to);
        var previous = prev?.StatementJson is { } pj
            ? JsonSerializer.Deserialize<SummaryStatement>(pj)?.Rows ?? [] : [];
        // Rows reported before but now absent enter with a current amount of 0, so they show as a
        // negative difference. Unchanged rows are dropped.
        var changes = rows
            .Select(r => (r.Country, r.IcDph, r.Code, r.PartnerName, Current: r.Amount))
            .Concat(previous.Where(p => !rows.Any(r => r.Country == p.Country && r.IcDph == p.IcDph && r.Code == p.Code))
                .Select(p => (p.Country, p.IcDph, p.Code, p.PartnerName, Current: 0m)))
            .Select(x =>
            {
                var before = previous.FirstOrDefault(p => p.Country == x.Country && p.IcDph == x.IcDph && p.Code == x.Code)?.Amount ?? 0m;
                return new SummaryStatementChange(x.Country, x.IcDph, x.PartnerName, x.Code, before, x.Current, Money.R2(x.Current - before));
            })
            .Where(c => c.Difference != 0)
            .OrderBy(c => c.Country).ThenBy(c => c.IcDph).ThenBy(c => c.Code)
            .ToList();
        // Previous is null only when no cancelled statement exists. A cancelled one without stored
        // JSON gives an empty list.
        return result with { PreviousClosingNo = prev?.SequenceNo, Previous = prev == null ? null : previous, Changes = changes };
    }
}
