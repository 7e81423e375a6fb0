/*
 * Turns a goods list into one A4 PDF and returns its bytes, using QuestPDF's fluent layout API.
 * Render first sorts the lines, gets per-rate VAT totals from GoodsLists.VatSummary, and defines
 * local formatters for money, quantities and dates in the sk-SK culture, which every part of the
 * layout reuses. The page has three parts: a header with document data, supplier and customer;
 * content with the item table, VAT recap, totals, optional note and two signature lines; and a
 * footer with page numbering. The printed totals come from the goods list object, not from summing
 * the lines here.
 */
using System.Globalization;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// PDF súpisky tovaru.
/// </summary>
public static class GoodsListPdf
{
    public static byte[] Render(GoodsList x, Domain.Company company, Partner? partner)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        // Sorting once here fixes the table order, and the same sorted list feeds VatSummary and
        // the row count shown under the totals.
        var lines = x.Lines.OrderBy(l => l.LineNo).ToList();
        var vat = GoodsLists.VatSummary(lines);
        // N2 in sk-SK gives two decimals with a comma separator and the culture's digit grouping,
        // so 1234.5 becomes 1 234,50 € with the culture's group separator.
        string money(decimal v) => v.ToString("N2", sk) + " €";
        // Whole quantities print with no decimals and others with exactly three, so 12 gives "12"
        // and 2.5 gives "2,500". N3 rounds anything finer, so 0.12345 gives "0,123".
        string num(decimal v) => v.ToString(v == Math.Truncate(v) ? "N0" : "N3", sk);
        // The period shows when either bound is set, and the missing bound prints as a dash
        // through D.
        string? period = x.PeriodFrom is not null || x.PeriodTo is not null
            ? $"{D(x.PeriodFrom)} – {D(x.PeriodTo)}"
            : null;

        // The whole layout is built in memory and GeneratePdf returns it as a byte array. Nothing
        // is written to disk here.
        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(36);
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));

            page.Header().Column(col =>
            {
                col.Item().Row(row =>
                {
                    row.RelativeItem().Column(s =>
                    {
                        s.Item().Text("SÚPISKA TOVARU").FontSize(18).Bold();
                        s.Item().Text($"Číslo: {x.Number}").FontSize(12).SemiBold();
                        s.Item().Text($"Dátum: {D(x.Date)}" + (period is null ? "" : $" · Obdobie dodávok: {period}"));
                        if (x.Transport is not null)
                            s.Item().Text($"Spôsob dopravy: {x.Transport}");
                        // Only the Invoiced status names an invoice, with a dash if InvoiceNumber
                        // is null. Every other status prints the open-list wording.
                        s.Item().Text(x.Status == GoodsListStatus.Invoiced
                            ? $"Vyfakturovaná faktúrou {x.InvoiceNumber ?? "–"}"
                            : "Otvorená – podklad na zbernú faktúru")
                            .FontColor(Colors.Grey.Darken1);
                    });
                    // The supplier block has a fixed width of 220 points, and the title block
                    // takes the remaining width.
                    row.ConstantItem(220).Column(s =>
                    {
                        s.Item().Text("Dodávateľ").FontSize(8).FontColor(Colors.Grey.Darken1);
                        s.Item().Text(company.Name).Bold();
                        // Trim strips leading and trailing spaces and commas, so an empty Street
                        // no longer leaves the line starting with ", ". An empty middle part is
                        // not cleaned up.
                        s.Item().Text($"{company.Street}, {company.Zip} {company.City}".Trim(' ', ','));
                        // IČO and DIČ are always printed, even when empty. The IČ DPH part is
                        // added only when it has a value.
                        s.Item().Text($"IČO: {company.Ico}  DIČ: {company.Dic}" +
                                    (string.IsNullOrEmpty(company.IcDph) ? "" : $"  IČ DPH: {company.IcDph}"));
                    });
                });

                col.Item().PaddingTop(10).Column(p =>
                {
                    p.Item().Text("Odberateľ").FontSize(8).FontColor(Colors.Grey.Darken1);
                    // The customer name comes from the goods list itself, so it prints even when
                    // partner is null. The address and ID lines need a Partner record.
                    p.Item().Text(x.PartnerName).Bold();
                    if (partner is not null)
                    {
                        p.Item().Text($"{partner.Street}, {partner.Zip} {partner.City}".Trim(' ', ','));
                        p.Item().Text($"IČO: {partner.Ico}" +
                            (string.IsNullOrEmpty(partner.Dic) ? "" : $"  DIČ: {partner.Dic}") +
                            (string.IsNullOrEmpty(partner.IcDph) ? "" : $"  IČ DPH: {partner.IcDph}"));
                    }
                });
            });

            page.Content().PaddingTop(14).Column(col =>
            {
                col.Item().Table(t =>
                {
                    // The table has nine columns. The header labels and each data row must supply
                    // exactly nine cells in this order, because QuestPDF fills table cells left to
                    // right and wraps to the next row.
                    t.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(22);
                        cd.RelativeColumn(5);
                        cd.RelativeColumn(2);
                        cd.ConstantColumn(34);
                        cd.RelativeColumn(1.4f);
                        cd.RelativeColumn(1.6f);
                        cd.ConstantColumn(34);
                        cd.RelativeColumn(1.8f);
                        cd.RelativeColumn(1.8f);
                    });

                    t.Header(h =>
                    {
                        // The second value of each tuple right-aligns the header over the numeric
                        // columns, matching the AlignRight on the data cells below.
                        foreach (var (label, right) in new[]
                        {
                            ("#", false), ("Popis", false), ("Dodací list", false), ("MJ", false),
                            ("Množstvo", true), ("Cena/MJ", true), ("DPH", true), ("Základ", true), ("Spolu", true)
                        })
                        {
                            var cell = h.Cell().BorderBottom(1).PaddingVertical(3);
                            (right ? cell.AlignRight() : cell).Text(label).SemiBold().FontSize(8.5f);
                        }
                    });

                    foreach (var l in lines)
                    {
                        // InvariantCulture keeps the line number free of culture-specific
                        // formatting.
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(l.LineNo.ToString(CultureInfo.InvariantCulture)).FontColor(Colors.Grey.Darken1);
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(l.Description);
                        // An empty string still emits a cell, which keeps the following cells in
                        // their columns.
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(l.DeliveryNoteNumber ?? "");
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(l.Unit);
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(num(l.Quantity));
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(money(l.UnitPrice));
                        // N0 rounds the rate to a whole number, so 20 prints as "20 %" and 10.5
                        // would round.
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(l.VatRate.ToString("N0", sk) + " %");
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(money(l.Net));
                        t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(money(l.Gross));
                    }

                    // A single cell spanning all nine columns stands in for the rows when the list
                    // is empty, so the table is not blank.
                    if (lines.Count == 0)
                        t.Cell().ColumnSpan(9).PaddingVertical(6)
                         .Text("Súpiska zatiaľ nemá žiadny riadok.").FontColor(Colors.Grey.Darken1);
                });

                col.Item().PaddingTop(10).Row(row =>
                {
                    row.RelativeItem().Column(v =>
                    {
                        // The recap heading and table appear only when VatSummary returns at least
                        // one rate row.
                        if (vat.Count > 0)
                        {
                            v.Item().Text("Rekapitulácia DPH").FontSize(8.5f).SemiBold();
                            v.Item().Table(t =>
                            {
                                t.ColumnsDefinition(cd => { cd.ConstantColumn(50); cd.ConstantColumn(80); cd.ConstantColumn(80); cd.ConstantColumn(80); });
                                t.Header(h =>
                                {
                                    h.Cell().BorderBottom(0.5f).Text("Sadzba").FontSize(8);
                                    h.Cell().BorderBottom(0.5f).AlignRight().Text("Základ").FontSize(8);
                                    h.Cell().BorderBottom(0.5f).AlignRight().Text("DPH").FontSize(8);
                                    h.Cell().BorderBottom(0.5f).AlignRight().Text("Spolu").FontSize(8);
                                });
                                foreach (var vr in vat)
                                {
                                    t.Cell().PaddingVertical(1).Text(vr.Rate.ToString("N0", sk) + " %");
                                    t.Cell().PaddingVertical(1).AlignRight().Text(money(vr.Net));
                                    t.Cell().PaddingVertical(1).AlignRight().Text(money(vr.Vat));
                                    t.Cell().PaddingVertical(1).AlignRight().Text(money(vr.Gross));
                                }
                            });
                        }
                    });
                    // These are the stored totals of the goods list, not sums of the rows printed
                    // above.
                    row.ConstantItem(200).AlignRight().Column(s =>
                    {
                        s.Item().Text($"Základ dane: {money(x.TotalNet)}");
                        s.Item().Text($"DPH: {money(x.TotalVat)}");
                        s.Item().PaddingTop(2).Text($"Celkom: {money(x.TotalGross)}").FontSize(12).Bold();
                        // The count is taken from the sorted lines list, so it always matches the
                        // number of table rows.
                        s.Item().Text($"{lines.Count} riadkov").FontSize(8).FontColor(Colors.Grey.Darken1);
                    });
                });

                // Only null suppresses the note. An empty string still adds a padded item.
                if (x.Note is not null)
                    col.Item().PaddingTop(8).Text(x.Note);

                col.Item().PaddingTop(36).Row(row =>
                {
                    row.RelativeItem().Column(s =>
                    {
                        s.Item().Text("______________________________");
                        s.Item().Text("vystavil (dodávateľ)").FontSize(8).FontColor(Colors.Grey.Darken1);
                    });
                    // A fixed 20-point gap separates the supplier and customer signature blocks.
                    row.ConstantItem(20);
                    row.RelativeItem().AlignRight().Column(s =>
                    {
                        s.Item().Text("______________________________");
                        s.Item().Text("prevzal (odberateľ)").FontSize(8).FontColor(Colors.Grey.Darken1);
                    });
                });
            });

            // The footer repeats on every page, so a long table that breaks across pages still
            // shows the document number and page X of Y.
            page.Footer().AlignCenter().Text(t =>
            {
                t.Span($"Súpiska tovaru {x.Number} · strana ");
                t.CurrentPageNumber();
                t.Span(" / ");
                t.TotalPages();
            });
        })).GeneratePdf();

        // Because D is a local function, it can be declared after the return and still be used
        // above. A null date prints as a dash, so the result is never actually null despite the
        // string? type.
        string? D(DateOnly? d) => d?.ToString("d. M. yyyy", sk) ?? "–";
    }
}
