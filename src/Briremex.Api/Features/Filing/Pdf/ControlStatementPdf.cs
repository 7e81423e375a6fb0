/*
 * Builds a landscape A4 PDF overview of a VAT control statement from a ControlStatement and its
 * Company and returns the PDF bytes. Render first works out the period and statement-kind labels,
 * then lays out a header, a footer with page numbers and one content column. In that column each
 * section from A.1 to D.2 gets either a heading plus a "no data" line or a heading plus a table,
 * drawn through local helpers. Row, CRow, Totals and the public SectionD turn records into string
 * arrays formatted with the sk-SK culture. Every table in the file is given seven headers, seven
 * widths and seven cells per row.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Filing.Pdf;

/// <summary>
/// PDF prehľad Kontrolného výkazu k dani – oddiely podľa KVDPHv25.
/// Údaje sa generujú rovnakým <see cref="VatControlStatement"/> ako XML.
/// </summary>
public static class ControlStatementPdf
{
    public static byte[] Render(ControlStatement s, Company company)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        // PeriodOf returns a month and a nullable quarter, and the quarter takes precedence when
        // it has a value.
        var (month, quarter) = FilingXmlVatReturn.PeriodOf(s.From, s.To);
        // For example, a quarter of 2 in 2025 gives "2. štvrťrok 2025", while month 3 with no
        // quarter gives "03/2025".
        var period = quarter is int q ? $"{q}. štvrťrok {s.From.Year}" : $"{month:00}/{s.From.Year}";
        // A null or unrecognised Kind falls through the discard arm, so such a statement is
        // labelled "riadny".
        var kind = s.Kind switch { "opravny" => "opravný", "dodatocny" => "dodatočný", _ => "riadny" };

        // QuestPDF flows this single page definition over as many physical pages as the content
        // needs, and GeneratePdf returns the finished document as a byte array.
        return QuestPDF.Fluent.Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Size(PageSizes.A4.Landscape());
                page.Margin(28);
                page.DefaultTextStyle(t => t.FontSize(8.5f).FontFamily("Lato"));

                page.Header().BorderBottom(1).PaddingBottom(6).Row(row =>
                {
                    row.RelativeItem().Column(c =>
                    {
                        c.Item().Text("KONTROLNÝ VÝKAZ – DAŇ Z PRIDANEJ HODNOTY").FontSize(13).Bold();
                        c.Item().Text($"{company.Name} · IČ DPH {company.IcDph} · DIČ {company.Dic}").FontSize(9);
                    });
                    // The right block has a fixed 260-point width, and the relative item on the
                    // left takes whatever width remains.
                    row.ConstantItem(260).AlignRight().Column(c =>
                    {
                        c.Item().Text($"Obdobie: {period}  ({s.From.ToString("d. M. yyyy", sk)} – {s.To.ToString("d. M. yyyy", sk)})").SemiBold();
                        c.Item().Text("Druh výkazu: " + kind);
                        c.Item().Text("Daňový úrad: " + company.TaxOfficeCode);
                    });
                });

                page.Footer().Row(row =>
                {
                    row.RelativeItem(1).Text("KVDPHv25 (§ 78a zákona č. 222/2004 Z. z.). Podklad vygenerovaný z účtovníctva – pred podaním skontrolujte v eDane.").FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                    row.ConstantItem(80).AlignRight().Text(t =>
                    {
                        t.Span("Strana ").FontSize(7.5f);
                        t.CurrentPageNumber().FontSize(7.5f);
                        t.Span(" / ").FontSize(7.5f);
                        t.TotalPages().FontSize(7.5f);
                    });
                });

                // The local functions at the end of this lambda are called from above their
                // declaration. Heading captures col, so headings and tables are added to the
                // column in the order the calls run.
                page.Content().PaddingTop(8).Column(col =>
                {
                    // ---- A.1 -----------------------------------------------
                    string[] cols = ["IČ DPH", "Číslo faktúry", "Dátum dodania", "Základ dane", "Suma dane", "Sadzba %", "Odpočítaná daň"];
                    // A width of 0 makes the invoice-number column relative, so it absorbs the
                    // width left over by the fixed columns. The same headers and widths are shared
                    // by A.1, B.1 and B.2.
                    float[] widths = [95, 0, 70, 80, 80, 55, 85];

                    Heading("A.1. Údaje z vyhotovenej faktúry o dodaní tovarov a služieb, pri ktorých je osobou povinnou platiť daň platiteľ (dodávateľ)");
                    // A.1 rows pass deduction false, so the "Odpočítaná daň" column stays blank in
                    // both the rows and the totals.
                    if (s.A1.Count == 0) Empty(col);
                    else Table(col, cols, s.A1.Select(r => Row(r, false)), Totals(s.A1, false), widths);

                    Heading("A.2. Údaje z vyhotovenej faktúry o dodaní tovarov s prenosom daňovej povinnosti na príjemcu (§ 69 ods. 12 písm. f) až j) zákona)");
                    if (s.A2.Count == 0) Empty(col);
                    else Table(col, new[] { "IČ DPH odberateľa", "Číslo faktúry", "Dátum dodania", "Základ dane", "Kód / druh tovaru", "Množstvo", "Merná jednotka" },
                        s.A2.Select(r =>
                        {
                            // The goods column prefers the name, falls back to the code, and is
                            // empty when both are null. A null quantity becomes an empty cell, and
                            // "0.##" drops trailing zeros, so 12.50 prints as "12,5".
                            var (code, name, qty, unit) = VatControlStatement.A2Fields(r);
                            return new[]
                            {
                                r.PartnerIcDph ?? "",
                                r.DocumentNumber,
                                r.Date.ToString("d. M. yyyy", sk),
                                r.Base.ToString("N2", sk),
                                name ?? code ?? "",
                                qty?.ToString("0.##", sk) ?? "",
                                unit ?? ""
                            };
                        }),
                        ["Spolu", $"{s.A2.Count} dokladov", "", s.A2.Sum(x => x.Base).ToString("N2", sk), "", "", ""],
                        [95, 0, 70, 80, 70, 70, 80]);

                    // ---- B -------------------------------------------------
                    Heading("B.1. Údaje z prijatej faktúry, pri ktorej je osobou povinnou platiť daň príjemca (samozdanenie podľa § 69 ods. 2, 3, 6, 7 a 9 až 12 zákona)");
                    // B.1 and B.2 pass deduction true, so the deducted-tax column repeats each
                    // row's Tax value.
                    if (s.B1.Count == 0) Empty(col);
                    else Table(col, cols, s.B1.Select(r => Row(r, true)), Totals(s.B1, true), widths);

                    Heading("B.2. Údaje z prijatej faktúry, z ktorej príjemca uplatňuje odpočítanie dane (dodávateľ je platiteľ)");
                    if (s.B2.Count == 0) Empty(col);
                    else Table(col, cols, s.B2.Select(r => Row(r, true)), Totals(s.B2, true), widths);

                    // This flag only changes the B.3.1 heading text. It rounds the B.3.1 tax plus
                    // all B.3.2 taxes through Money.R2 and compares the result with B32Threshold.
                    // The heading states a 3 000 € amount, so that text and the constant must
                    // agree.
                    bool supplierList = Money.R2(s.B31.Tax + s.B32.Sum(x => x.Tax)) >= VatControlStatement.B32Threshold;
                    Heading("B.3.1. Údaje z prijatých zjednodušených faktúr (§ 74 ods. 3), z ktorých príjemca uplatňuje odpočítanie dane – celková suma základov dane, dane a odpočítanej dane" +
                        (supplierList
                            ? " (odpočítaná daň zo zjednodušených faktúr za obdobie je 3 000 € a viac – tu len doklady bez IČ DPH / DIČ dodávateľa)"
                            : " (odpočítaná daň zo zjednodušených faktúr za obdobie je menej ako 3 000 €)"));
                    // B.3.1 has no empty-state branch and always prints one summary row, even when
                    // its base and tax are zero. Passing null as the totals suppresses the totals
                    // row.
                    Table(col, ["", "", "", "Základ dane", "Suma dane", "", "Odpočítaná daň"], [new[]
                    {
                        "spolu", "", "", s.B31.Base.ToString("N2", sk), s.B31.Tax.ToString("N2", sk), "", s.B31.Tax.ToString("N2", sk)
                    }], null, [95, 0, 70, 80, 80, 55, 85]);

                    Heading("B.3.2. Údaje z prijatých zjednodušených faktúr v členení podľa dodávateľov – ak je celková odpočítaná daň zo zjednodušených faktúr za obdobie 3 000 € a viac (§ 78a ods. 2 písm. d))");
                    // The supplier identifier falls back from IČ DPH to DIČ, and then to an empty
                    // string.
                    if (s.B32.Count == 0) Empty(col);
                    else Table(col, new[] { "IČ DPH / DIČ dodávateľa", "Dodávateľ", "", "Základ dane", "Suma dane", "", "Odpočítaná daň" },
                        s.B32.Select(r => new[]
                        {
                            r.PartnerIcDph ?? r.PartnerDic ?? "",
                            r.PartnerName ?? "",
                            "",
                            r.Base.ToString("N2", sk),
                            r.Tax.ToString("N2", sk),
                            "",
                            r.Tax.ToString("N2", sk)
                        }),
                        ["Spolu", $"{s.B32.Count} dodávateľov", "", s.B32.Sum(x => x.Base).ToString("N2", sk), s.B32.Sum(x => x.Tax).ToString("N2", sk), "", s.B32.Sum(x => x.Tax).ToString("N2", sk)],
                        [95, 0, 70, 80, 80, 55, 85]);

                    // ---- C -------------------------------------------------
                    string[] cc = ["IČ DPH", "Číslo opravnej faktúry", "Číslo pôvodnej faktúry", "Rozdiel základu", "Rozdiel dane", "Sadzba %", "Rozdiel odpočítanej dane"];
                    // Both invoice-number columns are relative, so they split the remaining width
                    // equally.
                    float[] cw = [95, 0, 0, 80, 80, 55, 95];

                    Heading("C.1. Údaje z vyhotovenej opravnej faktúry (dobropis / ťarchopis k oddielom A.1 a A.2)");
                    // C.1 totals leave the deducted-tax column empty, whereas C.2 below repeats
                    // the summed tax there.
                    if (s.C1.Count == 0) Empty(col);
                    else Table(col, cc, s.C1.Select(r => CRow(r, false)),
                        ["Spolu", $"{s.C1.Count} dokladov", "", s.C1.Sum(x => x.Base).ToString("N2", sk), s.C1.Sum(x => x.Tax).ToString("N2", sk), "", ""], cw);

                    Heading("C.2. Údaje z prijatej opravnej faktúry (k oddielom B.1 a B.2)");
                    if (s.C2.Count == 0) Empty(col);
                    else Table(col, cc, s.C2.Select(r => CRow(r, true)),
                        ["Spolu", $"{s.C2.Count} dokladov", "", s.C2.Sum(x => x.Base).ToString("N2", sk), s.C2.Sum(x => x.Tax).ToString("N2", sk), "", s.C2.Sum(x => x.Tax).ToString("N2", sk)], cw);

                    // ---- D -------------------------------------------------
                    string[] dc = ["Riadok XML", "Sadzba", "", "Celková suma obratov", "Základ dane", "Suma dane", "Sadzba %"];
                    float[] dw = [95, 0, 70, 90, 80, 80, 55];

                    Heading("D.1. Údaje o obratoch evidovaných pokladnicou e-kasa klient (vrátane opráv)");
                    if (s.D1.Count == 0) Empty(col);
                    else
                    {
                        // With turnover true, the totals row is labelled "SumaObratov" and takes
                        // its amount from DTotals rather than from summing the rows.
                        var (rows, totals) = SectionD(s.D1, turnover: true);
                        Table(col, dc, rows, totals, dw);
                    }

                    Heading("D.2. Údaje o dodaní tovarov a služieb iným ako platiteľom bez faktúry (zjednodušené doklady, vrátane opráv)");
                    if (s.D2.Count == 0) Empty(col);
                    else
                    {
                        var (rows, totals) = SectionD(s.D2, turnover: false);
                        // D.2 reuses the D widths but relabels the amount column, because its
                        // total is the plain sum of base plus tax.
                        Table(col, ["Riadok XML", "Sadzba", "", "Celková suma", "Základ dane", "Suma dane", "Sadzba %"], rows, totals, dw);
                    }

                    // ---- pomocné ------------------------------------------
                    void Heading(string text)
                    {
                        col.Item().PaddingTop(10).PaddingBottom(3).Text(text).FontSize(9.5f).SemiBold();
                    }

                    void Empty(ColumnDescriptor c)
                    {
                        // The target column is passed in explicitly; every call in this method
                        // passes col.
                        c.Item().PaddingLeft(4).Text("— bez údajov —").FontSize(8).FontColor(Colors.Grey.Darken1);
                    }

                    // Cells fill the table left to right and wrap to the next row after the last
                    // defined column. Each row array and the totals array must therefore have
                    // exactly as many entries as columnWidths, or the cells shift into the wrong
                    // columns.
                    void Table(ColumnDescriptor c, string[] headers, IEnumerable<string[]> tableRows, string[]? tableTotals, float[] columnWidths)
                    {
                        c.Item().Table(t =>
                        {
                            t.ColumnsDefinition(cd =>
                            {
                                foreach (var w in columnWidths)
                                {
                                    // Any width of zero or less becomes a relative column, and
                                    // positive widths are fixed in points.
                                    if (w <= 0) cd.RelativeColumn();
                                    else cd.ConstantColumn(w);
                                }
                            });

                            t.Header(h =>
                            {
                                foreach (var header in headers)
                                    h.Cell().Background(Colors.Grey.Lighten3).BorderBottom(0.75f).Padding(3).Text(header).SemiBold().FontSize(7.5f);
                            });

                            foreach (var r in tableRows)
                            {
                                for (int i = 0; i < r.Length; i++)
                                {
                                    var cell = t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(2).PaddingHorizontal(3);
                                    // From the fourth column on, a cell is right-aligned only if
                                    // its text parses as an sk-SK decimal. For example, "1 234,50"
                                    // or a rate of "20" is right-aligned, while an empty string or
                                    // "bez dane" stays left-aligned.
                                    var aligned = i >= 3 && decimal.TryParse(r[i], NumberStyles.Any, sk, out _) ? cell.AlignRight() : cell;
                                    aligned.Text(r[i]).FontSize(8);
                                }
                            }

                            if (tableTotals != null)
                            {
                                for (int i = 0; i < tableTotals.Length; i++)
                                {
                                    var cell = t.Cell().BorderTop(0.75f).PaddingVertical(3).PaddingHorizontal(3);
                                    // In the totals row, every cell from the fourth column on is
                                    // right-aligned unconditionally, including empty ones.
                                    var aligned = i >= 3 ? cell.AlignRight() : cell;
                                    aligned.Text(tableTotals[i]).SemiBold().FontSize(8);
                                }
                            }
                        });
                    }

                    // Row is static, so it cannot capture sk and must fetch the culture itself. A
                    // rate of 20 prints as "20" and 10.5 prints as "10,5". The last cell repeats
                    // Tax only for received invoices.
                    static string[] Row(VatReturnEndpoints.KvRow r, bool deduction) =>
                    [
                        r.PartnerIcDph ?? "",
                        r.DocumentNumber,
                        r.Date.ToString("d. M. yyyy", CultureInfo.GetCultureInfo("sk-SK")),
                        r.Base.ToString("N2", CultureInfo.GetCultureInfo("sk-SK")),
                        r.Tax.ToString("N2", CultureInfo.GetCultureInfo("sk-SK")),
                        r.Rate.ToString("0.##", CultureInfo.GetCultureInfo("sk-SK")),
                        deduction ? r.Tax.ToString("N2", CultureInfo.GetCultureInfo("sk-SK")) : ""
                    ];

                    static string[] Totals(IEnumerable<VatReturnEndpoints.KvRow> rows, bool deduction)
                    {
                        // The rows are materialised once, so the count and the three sums all
                        // iterate the same list.
                        var list = rows.ToList();
                        return ["Spolu", $"{list.Count} dokladov", "",
                            list.Sum(x => x.Base).ToString("N2", CultureInfo.GetCultureInfo("sk-SK")),
                            list.Sum(x => x.Tax).ToString("N2", CultureInfo.GetCultureInfo("sk-SK")),
                            "", deduction ? list.Sum(x => x.Tax).ToString("N2", CultureInfo.GetCultureInfo("sk-SK")) : ""];
                    }

                    // A credit row with no original invoice number shows an empty cell, and the
                    // deduction flag works as it does in Row.
                    static string[] CRow(KvCreditRow r, bool deduction) =>
                    [
                        r.PartnerIcDph ?? "",
                        r.DocumentNumber,
                        r.OriginalNumber ?? "",
                        r.Base.ToString("N2", CultureInfo.GetCultureInfo("sk-SK")),
                        r.Tax.ToString("N2", CultureInfo.GetCultureInfo("sk-SK")),
                        r.Rate.ToString("0.##", CultureInfo.GetCultureInfo("sk-SK")),
                        deduction ? r.Tax.ToString("N2", CultureInfo.GetCultureInfo("sk-SK")) : ""
                    ];
                });
            });
        }).GeneratePdf();
    }

    /// <summary>Riadky oddielu D s medzisúčtami podľa sadzieb a riadkom "Spolu".</summary>
    public static (List<string[]> Rows, string[] Totals) SectionD(IReadOnlyList<KvSumRow> rows, bool turnover)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        // DTotals supplies the standard-rate and reduced-rate subtotals and the turnover figure
        // that appear below the detail rows.
        var totals = VatControlStatement.DTotals(rows);
        var list = rows.Select(r =>
        {
            // A rate of zero or less is labelled "bez dane" before the Reduced flag is checked.
            // For example, Rate 20 with Reduced false gives "základná".
            string rate = r.Rate <= 0 ? "bez dane" : r.Reduced ? "znížená" : "základná";
            // The fourth cell is the gross amount: a base of 100,00 and tax of 20,00 show 120,00.
            return new[]
            {
                "", rate, "", (r.Base + r.Tax).ToString("N2", sk),
                r.Base.ToString("N2", sk), r.Tax.ToString("N2", sk), r.Rate.ToString("0.##", sk)
            };
        }).ToList();
        // The two subtotal rows are appended after the detail rows, and their first cell carries
        // the XML row names.
        list.Add(["Z / D", "základná sadzba", "", "", totals.StandardBase.ToString("N2", sk), totals.StandardTax.ToString("N2", sk), ""]);
        list.Add(["ZZn / DZn", "znížené sadzby", "", "", totals.ReducedBase.ToString("N2", sk), totals.ReducedTax.ToString("N2", sk), ""]);
        // For D.2, the total is the gross sum of the rows. For example, rows of (100, 20) and (50,
        // 5) give 175,00. The base and tax totals sum only the detail rows, so the subtotal rows
        // are never counted twice.
        var sum = new[] { "Spolu", turnover ? "SumaObratov" : "", "",
            (turnover ? totals.Turnover : rows.Sum(r => r.Base + r.Tax)).ToString("N2", sk),
            rows.Sum(r => r.Base).ToString("N2", sk), rows.Sum(r => r.Tax).ToString("N2", sk), "" };
        // The totals are returned apart from the rows so that Table draws them as its bold totals
        // row.
        return (list, sum);
    }
}
