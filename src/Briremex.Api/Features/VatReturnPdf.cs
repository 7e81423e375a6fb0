/*
 * Renders a VAT return draft for a company as an A4 PDF and returns the PDF bytes. Render builds
 * the QuestPDF document in one nested pass. The header shows the period, the company
 * identification and checkbox rows, and the content holds the line table, the totals, a note for
 * supplementary returns, a signature line and an explanatory footnote. When Kind is "dodatocne",
 * the table gets two extra difference columns, filled from r.Differences by matching line code.
 * Amounts and dates are formatted with Slovak culture.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Generates a paper-form-style PDF of the VAT return draft. The rows follow the form's
/// columns Základ dane v eurách / Daň v eurách; the difference columns
/// exist only in a supplementary return.
/// </summary>
public static class VatReturnPdf
{
    public static byte[] Render(VatReturn r, Company company)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        // When From and To fall in different months, the period is labelled as a quarter derived
        // from From's month: month 4 gives (4 − 1) / 3 + 1 = 2, so "2. štvrťrok". Otherwise it
        // prints as two-digit month and year.
        string period = r.From.Month != r.To.Month
            ? $"{(r.From.Month - 1) / 3 + 1}. štvrťrok {r.From.Year}"
            : $"{r.From:MM}/{r.From.Year}";
        // Formats amounts with two decimals, Slovak digit grouping and a decimal comma. A null
        // amount becomes an empty cell rather than "0,00".
        string N(decimal? v) => v?.ToString("N2", sk) ?? "";
        // Being static, this local function cannot capture sk, so it fetches the culture again.
        // The pattern prints day and month without leading zeros.
        static string Fmt(DateOnly d) => d.ToString("d. M. yyyy", CultureInfo.GetCultureInfo("sk-SK"));

        return QuestPDF.Fluent.Document.Create(container => container.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(36);
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));

            page.Header().Column(col =>
            {
                col.Item().Row(row =>
                {
                    row.RelativeItem(1).Column(h =>
                    {
                        h.Item().Text("DAŇOVÉ PRIZNANIE K DANI Z PRIDANEJ HODNOTY").FontSize(14).Bold();
                        h.Item().Text("podklad pre tlačivo DPH – koncept, pred podaním overte v eDane")
                            .FontSize(8).FontColor(Colors.Grey.Darken1);
                    });
                    row.ConstantItem(220).AlignRight().Column(h =>
                    {
                        h.Item().Text($"Zdaňovacie obdobie: {period}").SemiBold();
                        h.Item().Text($"{Fmt(r.From)} – {Fmt(r.To)}");
                    });
                });
                col.Item().PaddingTop(8).Row(row =>
                {
                    row.RelativeItem(1).Column(h =>
                    {
                        h.Item().Text($"IČ DPH: {company.IcDph}").SemiBold();
                        h.Item().Text(Vat.VatPolicy.Of(company).RegistrationLabel);
                        h.Item().Text(company.Name);
                        h.Item().Text($"{company.Street}, {company.Zip} {company.City}");
                        h.Item().Text($"IČO: {company.Ico}");
                    });
                    row.ConstantItem(260).Column(h =>
                    {
                        h.Item().Text("Druh priznania:").SemiBold();
                        // Kind is compared against exact lowercase strings, so any other value
                        // leaves all three boxes unticked.
                        h.Item().Text($"{CheckBox(r.Kind == "riadne")} riadne   {CheckBox(r.Kind == "opravne")} opravné   {CheckBox(r.Kind == "dodatocne")} dodatočné");
                        h.Item().Text($"{CheckBox(r.NoLiability)} Nevznikla daňová povinnosť ani nárok na odpočet dane").FontSize(8.5f);
                        // The payer box is ticked whatever the input.
                        h.Item().Text($"{CheckBox(true)} Platiteľ dane   {CheckBox(false)} Iná osoba").FontSize(8.5f);
                    });
                });
            });

            page.Content().PaddingTop(14).Column(col =>
            {
                // This flag controls the column definitions, the header cells and the row cells
                // together. QuestPDF fills table cells left to right across the defined columns,
                // so one missing or extra cell would shift every later cell.
                bool dodatocne = r.Kind == "dodatocne";
                col.Item().Table(t =>
                {
                    t.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(34);   // Riadok
                        cd.RelativeColumn(5);    // Údaj
                        cd.ConstantColumn(90);   // Základ dane v eurách
                        cd.ConstantColumn(90);   // Daň v eurách
                        if (dodatocne) { cd.ConstantColumn(90); cd.ConstantColumn(90); }   // Rozdiel
                    });
                    t.Header(h =>
                    {
                        static void Cell(IContainer c, string s) => c.Background(Colors.Grey.Lighten3)
                            .BorderBottom(0.75f).Padding(4).Text(s).FontSize(8.5f).SemiBold();
                        Cell(h.Cell(), "Riadok");
                        Cell(h.Cell(), "Údaj");
                        Cell(h.Cell(), "Základ dane v eurách");
                        Cell(h.Cell(), "Daň v eurách");
                        if (dodatocne) { Cell(h.Cell(), "Rozdiel – základ"); Cell(h.Cell(), "Rozdiel – daň"); }
                    });
                    // Empty form rows (rNN) are shown only when a difference exists for them.
                    foreach (var l in r.Lines.Where(l =>
                                 !(l.Code.StartsWith('r')
                                   && (l.Base ?? 0) == 0 && (l.Tax ?? 0) == 0
                                   && (r.Differences == null || !r.Differences.Any(d => d.Code == l.Code)))))
                    {
                        // Rows 19, 27, 31 and 32, which the footnote describes as totals and
                        // results, are printed bold, and so is r35.
                        bool bold = l.Code is "19" or "27" or "31" or "32" or "r35";
                        // This stays null when there is no differences list or no entry for this
                        // code. N then prints the difference cells empty.
                        var dif = r.Differences?.FirstOrDefault(x => x.Code == l.Code);
                        // Applies the shared border, padding and optional right alignment, and
                        // bolds the text when the current row is bold. It returns the original
                        // container d, not the styled chain.
                        T Cell<T>(T d, string s, bool right = false)
                            where T : IContainer
                        {
                            var c = d.BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).PaddingHorizontal(4);
                            var txt = (right ? c.AlignRight() : c).Text(s);
                            if (bold) txt.Bold();
                            return d;
                        }
                        Cell(t.Cell(), l.Code);
                        Cell(t.Cell(), l.Label);
                        Cell(t.Cell(), N(l.Base), true);
                        Cell(t.Cell(), N(l.Tax), true);
                        if (dodatocne)
                        {
                            Cell(t.Cell(), N(dif?.Base), true);
                            Cell(t.Cell(), N(dif?.Tax), true);
                        }
                    }
                });
                col.Item().PaddingTop(12).Row(row =>
                {
                    row.RelativeItem(1).Text($"Daň spolu vrátane opráv (r. 19 + r. 08): {N(r.OutputTax)} €    Odpočítanie dane vrátane opráv (r. 27 − r. 28): {N(r.InputTax)} €");
                    // The absolute value is printed because ResultLabel already tells which way
                    // the result goes.
                    row.ConstantItem(260).AlignRight().Text($"{r.ResultLabel}: {N(Math.Abs(r.Result))} €").FontSize(11).Bold();
                });
                if (dodatocne)
                {
                    // The difference result sums the Tax of rows 31 and 32 in Differences, with a
                    // null Tax counted as zero. If Differences is null, the sum is null and N
                    // prints nothing.
                    col.Item().PaddingTop(8).Text(r.Previous != null
                        ? $"Dodatočné priznanie: rozdiely sú vypočítané oproti zrušenej uzávierke DPH č. {r.PreviousClosingNo} (podané priznanie). Výsledok rozdielu: {N(r.Differences?.Where(d => d.Code is "31" or "32").Sum(d => d.Tax ?? 0))} €."
                        : "Dodatočné priznanie: za toto obdobie nie je zrušená uzávierka DPH, rozdiel oproti podanému priznaniu nie je možné vypočítať – doplňte ho ručne.")
                        .FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                }
                col.Item().PaddingTop(16).Row(row =>
                {
                    // The date comes from the server clock at render time, not from the tax
                    // period.
                    row.RelativeItem(1).Text($"Vypracoval: ______________________    Dátum: {Fmt(DateOnly.FromDateTime(DateTime.Today))}");
                    row.RelativeItem(1).AlignRight().Text("Podpis: ______________________");
                });
                col.Item().PaddingTop(10).Text($"Podklad vychádza z {r.Documents} dokladov s dátumom uplatnenia dane v období. Riadky 01–06 dodania podľa sadzieb, 07–08 oprava základu dane a dane z vydaných dobropisov a ťarchopisov (§ 25 ods. 1 až 3; tlačivo r. 24/25), 15 oslobodené dodania spolu (tlačivo r. 13), 19 daň spolu, 21–26 odpočítanie dane podľa sadzieb, 27 odpočítanie spolu, 28 oprava odpočítanej dane z prijatých dobropisov a ťarchopisov (§ 53 ods. 1; tlačivo r. 28), 31 vlastná daňová povinnosť, 32 nadmerný odpočet; riadky rNN sú riadky tlačiva DPHv25 priamo podľa typov súm (nadobudnutie § 11, samozdanenie § 69, z toho § 43 / vývoz, z toho § 51 ods. 1 písm. a) a d), § 25a, § 53b, § 79).")
                    .FontSize(8).FontColor(Colors.Grey.Darken1);
            });

            // QuestPDF fills in the current page and total page numbers for each page.
            page.Footer().AlignCenter().Text(t =>
            {
                t.Span("Strana ");
                t.CurrentPageNumber();
                t.Span(" / ");
                t.TotalPages();
            });
        })).GeneratePdf();
    }

    /// <summary>
    /// Plain-text markers let the checkboxes sit inside ordinary text lines.
    /// </summary>
    internal static string CheckBox(bool on) => on ? "[X]" : "[ ]";
}
