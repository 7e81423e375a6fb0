/*
 * Loads sales document lines for the data warehouse report and writes a finished report as CSV.
 * LoadAsync narrows documents in the database, flattens them to one row per item, and then loads
 * the referenced stock cards in a second query, joining them to the rows in memory. Csv writes a
 * header, one line per report row and a totals line. Columns are separated by semicolons, lines
 * end with CRLF, and the text is encoded as UTF-8 with a BOM.
 */
using System.Globalization;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Reports;

public static partial class DataWarehouse
{
    // Riadky predajných dokladov (bez konceptov a stornovaných) v období, voliteľne len partner alebo len tovar;
    // ku každému riadku kód, názov a MJ skladovej karty, ak ju má.
    private static async Task<List<Line>> LoadAsync(AppDbContext db, DataWarehouseQuery q)
    {
        var docs = db.Documents.AsNoTracking()
            .Where(d => SalesTypes.Contains(d.Type)
                        && d.Status != DocumentStatus.Draft && d.Status != DocumentStatus.Cancelled);
        // Both period bounds are inclusive and are applied only when given, so a null bound leaves
        // that side open.
        if (q.From is { } from) docs = docs.Where(d => d.IssueDate >= from);
        if (q.To is { } to) docs = docs.Where(d => d.IssueDate <= to);
        if (q.PartnerId is { } partnerId) docs = docs.Where(d => d.PartnerId == partnerId);

        // This yields one pair per item, so a document with no items contributes nothing.
        var items = docs.SelectMany(d => d.Items, (d, i) => new { d, i });
        // The stock filter works on items rather than documents, so a matching document still
        // contributes only its lines for this card.
        if (q.StockItemId is { } stockItemId) items = items.Where(x => x.i.StockItemId == stockItemId);

        var rows = await items
            .Select(x => new
            {
                x.d.Id, x.d.Type, x.d.IssueDate, x.d.Currency, x.d.ExchangeRate, x.d.TotalGross,
                x.d.PartnerId, x.d.PartnerCode, x.d.PartnerName,
                x.i.StockItemId, x.i.Description, x.i.Unit, x.i.Quantity, x.i.Net, x.i.Vat, x.i.Gross,
            })
            .ToListAsync();

        // Lines without a card are skipped, and Distinct keeps the IN list of the card query to
        // one entry per card.
        var cardIds = rows.Where(r => r.StockItemId != null).Select(r => r.StockItemId!.Value).Distinct().ToList();
        var cards = await db.StockItems.AsNoTracking().Where(s => cardIds.Contains(s.Id))
                .ToDictionaryAsync(s => s.Id, s => new { s.Code, s.Name, s.Unit });

        return rows.Select(r =>
        {
            // A line with no card, or whose card id is not among the loaded cards, gets null card
            // code, name and unit.
            var card = r.StockItemId is { } id ? cards.GetValueOrDefault(id) : null;
            return new Line(r.Id, r.Type, r.IssueDate, r.Currency, r.ExchangeRate, r.TotalGross,
                r.PartnerId, r.PartnerCode, r.PartnerName,
                r.StockItemId, card?.Code, card?.Name, card?.Unit,
                r.Description, r.Unit, r.Quantity, r.Net, r.Vat, r.Gross);
        }).ToList();
    }

    /// <summary>Report ako CSV (bodkočiarka, UTF-8 s BOM) – jeden riadok na skupinu a riadok súčtov.</summary>
    public static byte[] Csv(DataWarehouseReport r)
    {
        string[] header =
        [
            "Skupina", "Detail", "Kód partnera", "Partner", "Kód tovaru", "Tovar", "Mesiac", "MJ",
            "Množstvo", "Základ (EUR)", "DPH (EUR)", "Spolu (EUR)", "Počet dokladov", "Posledný predaj",
        ];
        var sb = new StringBuilder();
        // Encoding.UTF8.GetBytes emits no preamble, so the BOM is written here as a leading
        // character and encoded as EF BB BF.
        sb.Append('\uFEFF').Append(string.Join(';', header.Select(Cell))).Append("\r\n");
        foreach (var row in r.Rows)
        {
            // There are 14 cells, matching the header order, and quantity goes through Num with 3
            // decimals. The last sale date is written as day.month.year and is left empty when
            // missing.
            string[] cells =
            [
                Cell(row.Label), Cell(row.Detail ?? ""), Cell(row.PartnerCode ?? ""), Cell(row.PartnerName ?? ""),
                Cell(row.ItemCode ?? ""), Cell(row.ItemName ?? ""), Cell(row.Month ?? ""), Cell(row.Unit ?? ""),
                Num(row.Quantity, 3), Num(row.Net), Num(row.Vat), Num(row.Gross),
                row.Documents.ToString(CultureInfo.InvariantCulture),
                row.LastSale?.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture) ?? "",
            ];
            sb.Append(string.Join(';', cells)).Append("\r\n");
        }
        // The label plus seven empty cells fill the eight text columns, so the totals line up
        // under the amount and count columns of the header.
        string[] total =
        [
            "Spolu", "", "", "", "", "", "", "",
            Num(r.Totals.Quantity, 3), Num(r.Totals.Net), Num(r.Totals.Vat), Num(r.Totals.Gross),
            r.Totals.Documents.ToString(CultureInfo.InvariantCulture), "",
        ];
        sb.Append(string.Join(';', total)).Append("\r\n");
        return Encoding.UTF8.GetBytes(sb.ToString());
    }
}
