/*
 * Renders a summary VAT statement for a company as an A4 PDF and returns its bytes. Render first
 * derives the period label, the statement kind and local formatters. It then builds a header with
 * company and period details, a footer with page numbering, and a content column. That column
 * holds the statement rows table with a total, followed by a supporting documents table when any
 * documents exist. CodeLabel supplies the row code captions, and the Cell and CellC helpers give
 * both tables their shared cell borders and padding.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Filing.Pdf;

/// <summary>Súhrnný výkaz DPH ako PDF podklad – riadky výkazu a doklady za nimi.</summary>
public static class SummaryStatementPdf
{
    /// <summary>
    /// Codes 0, 1 and 2 get a caption with their legal reference. Any other value falls back to its
    /// plain number, so an unexpected code still prints instead of failing.
    /// </summary>
    public static string CodeLabel(int code) => code switch
    {
        0 => "0 – dodanie tovaru (§ 43)",
        1 => "1 – trojstranný obchod (§ 45)",
        2 => "2 – dodanie služby (§ 15 ods. 1)",
        _ => code.ToString(),
    };

    public static byte[] Render(SummaryStatement s, Company company)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        // A non-null quarter takes precedence. Quarter 2 prints as "2. štvrťrok" followed by the
        // year, otherwise month 3 prints as "03/" and the year. Both forms use the year of From,
        // so a period crossing a year boundary is labelled by its start year.
        var (month, quarter) = FilingXmlVatReturn.PeriodOf(s.From, s.To);
        var period = quarter is { } q ? $"{q}. štvrťrok {s.From.Year}" : $"{month:00}/{s.From.Year}";
        // Only the exact strings "opravny" and "dodatocny" map to the corrective and supplementary
        // labels. Any other value, null included, prints as the regular kind.
        var kind = s.Kind switch { "opravny" => "opravný", "dodatocny" => "dodatočný", _ => "riadny" };

        // Slovak number formatting uses two decimals, a decimal comma and the culture's space as
        // the group separator, so 1234.5 prints as 1 234,50.
        string Mon(decimal v) => v.ToString("N2", sk);
        // Day and month have no leading zeros, so the fifth day of March prints as "5. 3."
        // followed by the year.
        string Date(DateOnly d) => d.ToString("d. M. yyyy", sk);

        return QuestPDF.Fluent.Document.Create(doc => doc.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(32);
            page.DefaultTextStyle(t => t.FontSize(9).FontFamily("Lato"));
            page.Header().BorderBottom(1).PaddingBottom(6).Row(row =>
            {
                row.RelativeItem().Column(c =>
                {
                    c.Item().Text("SÚHRNNÝ VÝKAZ – DAŇ Z PRIDANEJ HODNOTY").FontSize(13).Bold();
                    c.Item().Text($"{company.Name} · IČ DPH {company.IcDph} · DIČ {company.Dic}").FontSize(9);
                });
                row.ConstantItem(230).AlignRight().Column(c =>
                {
                    c.Item().Text($"Obdobie: {period}  ({Date(s.From)} – {Date(s.To)})").SemiBold();
                    c.Item().Text("Druh výkazu: " + kind);
                    c.Item().Text("Daňový úrad: " + company.TaxOfficeCode);
                });
            });
            page.Footer().Row(row =>
            {
                row.RelativeItem().Text("SVDPHv20 (§ 80 zákona č. 222/2004 Z. z.). Podklad vygenerovaný z účtovníctva – pred podaním skontrolujte v eDane.")
                    .FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                row.ConstantItem(80).AlignRight().Text(t =>
                {
                    t.Span("Strana ").FontSize(7.5f);
                    // QuestPDF fills in the current and total page numbers at layout time,
                    // producing text such as "Strana 2 / 3".
                    t.CurrentPageNumber().FontSize(7.5f);
                    t.Span(" / ").FontSize(7.5f);
                    t.TotalPages().FontSize(7.5f);
                });
            });
            page.Content().PaddingTop(10).Column(col =>
            {
                col.Item().PaddingBottom(4).Text("Riadky výkazu").SemiBold().FontSize(10);
                // With no rows, the whole table, including its total line, is replaced by a note,
                // so s.Total is not printed in that case.
                if (s.Rows.Count == 0)
                    col.Item().PaddingLeft(4).Text("— v období nie sú dodania do iných členských štátov —").FontColor(Colors.Grey.Darken1);
                else col.Item().Table(t =>
                {
                    t.ColumnsDefinition(cd =>
                    {
                        // These six widths match the six header captions and the six cells written
                        // per row. Only the partner name column stretches to take the remaining
                        // width.
                        cd.ConstantColumn(40); cd.ConstantColumn(110); cd.RelativeColumn();
                        cd.ConstantColumn(150); cd.ConstantColumn(60); cd.ConstantColumn(95);
                    });
                    t.Header(h =>
                    {
                        foreach (var head in new[] { "Štát", "IČ DPH odberateľa", "Odberateľ", "Kód", "Doklady", "Hodnota v eurách" })
                            h.Cell().Background(Colors.Grey.Lighten3).BorderBottom(0.75f).Padding(3).Text(head).SemiBold().FontSize(8);
                    });
                    // Cells fill the table left to right in the order they are written. Each row
                    // must therefore emit exactly six cells, or every later row shifts by a
                    // column.
                    foreach (var r in s.Rows)
                    {
                        Cell(t).Text(r.Country);
                        Cell(t).Text(r.IcDph);
                        Cell(t).Text(r.PartnerName ?? "");
                        Cell(t).Text(CodeLabel(r.Code)).FontSize(8);
                        Cell(t).AlignRight().Text(r.Documents.ToString(sk));
                        Cell(t).AlignRight().Text(Mon(r.Amount));
                    }
                    // The caption spans the first five columns so the amount lands in the value
                    // column. The printed figure is s.Total as supplied, not a sum computed here
                    // from the rows.
                    t.Cell().ColumnSpan(5).BorderTop(0.75f).PaddingVertical(3).PaddingHorizontal(3)
                        .Text($"Celková hodnota dodaní ({s.Rows.Count} riadkov)").SemiBold();
                    t.Cell().BorderTop(0.75f).PaddingVertical(3).PaddingHorizontal(3).AlignRight().Text(Mon(s.Total)).SemiBold();
                });

                // The documents section depends only on Documents, so it can appear even when the
                // rows table shows the empty note.
                if (s.Documents.Count > 0)
                {
                    col.Item().PaddingTop(12).PaddingBottom(4).Text("Doklady za riadkami").SemiBold().FontSize(10);
                    col.Item().Table(t =>
                    {
                        t.ColumnsDefinition(cd =>
                        {
                            cd.ConstantColumn(70); cd.ConstantColumn(100); cd.ConstantColumn(110);
                            cd.RelativeColumn(); cd.ConstantColumn(40); cd.ConstantColumn(90);
                        });
                        t.Header(h =>
                        {
                            foreach (var head in new[] { "Dátum DPH", "Číslo dokladu", "IČ DPH", "Odberateľ", "Kód", "Hodnota" })
                                h.Cell().Background(Colors.Grey.Lighten3).BorderBottom(0.75f).Padding(3).Text(head).SemiBold().FontSize(8);
                        });
                        foreach (var d in s.Documents)
                        {
                            CellC(t).Text(Date(d.VatDate)).FontSize(8);
                            CellC(t).Text(d.Number).FontSize(8);
                            CellC(t).Text(d.IcDph).FontSize(8);
                            CellC(t).Text(d.PartnerName ?? "").FontSize(8);
                            // This table prints the bare numeric code, unlike the captioned form
                            // used in the rows table.
                            CellC(t).AlignCenter().Text(d.Code.ToString()).FontSize(8);
                            CellC(t).AlignRight().Text(Mon(d.Amount)).FontSize(8);
                        }
                    });
                }
            });
        }))
            .GeneratePdf();
    }

    /// <summary>
    /// CellC is identical except for slightly tighter vertical padding, which suits the denser
    /// 8-point documents table.
    /// </summary>
    private static IContainer Cell(TableDescriptor t) => t.Cell().BorderBottom(0.25f)
        .BorderColor(Colors.Grey.Lighten2).PaddingVertical(2.5f).PaddingHorizontal(3);
    private static IContainer CellC(TableDescriptor t) => t.Cell().BorderBottom(0.25f)
        .BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).PaddingHorizontal(3);
}
