/*
 * Builds a Slovak financial statement as a four-page A4 PDF with QuestPDF: a title page, then the
 * asset side, the liability side and the income statement. Render picks the layout from fs.Set.
 * "POD" gets gross, correction and net asset columns plus the small/large unit boxes, and any
 * other value gets the simpler micro-entity layout. Every page first goes through the shared Base
 * header and footer. Each statement table is drawn by RenderRows, with a per-layout selector that
 * turns a row into its value cells. IdentificationLines supplies the label/value pairs printed on
 * the title page and is public, so the same pairs are available outside Render.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>Účtovná závierka (Úč POD 3-01 / Úč MÚJ 3-01) ako PDF podklad pre ručné podanie cez RÚZ.</summary>
public static class FinancialStatementsPdf
{
    /// <summary>
    /// Returns the pairs in print order. The register line appears only when RegisterEntry is not
    /// blank, a null phone or email becomes an empty value, and the approval date is always a
    /// dotted blank. The compilation date is formatted "d. M. yyyy" with sk-SK, so day and month
    /// have no leading zeros.
    /// </summary>
    public static IReadOnlyList<(string Label, string Value)> IdentificationLines(
        FinancialStatements fs, DateOnly compiled)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        var c = fs.Company;
        var lines = new List<(string, string)>
        {
            ("Obchodné meno (názov) účtovnej jednotky", c.Name),
            ("Sídlo účtovnej jednotky", $"{c.Street}, {c.Zip} {c.City}"),
        };
        if (!string.IsNullOrWhiteSpace(c.RegisterEntry))
            lines.Add(("Označenie obchodného registra a číslo zápisu", c.RegisterEntry.Replace("\r", "").Replace("\n", ", ")));
        lines.Add(("Telefónne číslo", c.Phone ?? ""));
        lines.Add(("E-mailová adresa", c.Email ?? ""));
        lines.Add(("Zostavená dňa", compiled.ToString("d. M. yyyy", sk)));
        lines.Add(("Schválená dňa", "…………………"));
        return lines;
    }

    /// <summary>
    /// Returns the finished PDF bytes. The local helpers below capture sk, pod and c, so they only
    /// work inside this call.
    /// </summary>
    public static byte[] Render(FinancialStatements fs, DateOnly compiled)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        // The comparison is exact and case-sensitive, so "pod" or any other value falls through to
        // the micro-entity layout.
        bool pod = fs.Set == "POD";
        var c = fs.Company;

        string title = pod
            ? "ÚČTOVNÁ ZÁVIERKA podnikateľov v podvojnom účtovníctve"
            : "ÚČTOVNÁ ZÁVIERKA mikro účtovnej jednotky";
        string footerNote = fs.FormCode + " · " + (pod ? "MF SR č. 18009/2014" : "MF SR č. 18008/2014")
                            + " · podklad vygenerovaný z účtovníctva, pred podaním skontrolujte v eDane / RÚZ.";

        // A zero amount prints as an empty cell rather than "0". N0 rounds to whole euros and
        // groups thousands by sk-SK rules, so 1234567.6 prints as "1 234 568", while 0.4 is not
        // zero and prints "0".
        string FormatCurrency(decimal v) => v == 0 ? "" : v.ToString("N0", sk);
        string FormatDate(DateOnly d) => d.ToString("d. M. yyyy", sk);

        // Splits the SK NACE code into three parts. The first two are padded to two digits on the
        // title page.
        var nace = FinancialStatementsXml.NaceParts(c.SkNace);

        // Applies A4, a 28-pt margin and an 8.5-pt Lato base font. It then adds a header with the
        // subtitle, company IDs and period, and a footer with the form note and "Strana X / Y".
        // Every page calls it before setting its content.
        void Base(PageDescriptor page, string subtitle)
        {
            page.Size(PageSizes.A4);
            page.Margin(28);
            page.DefaultTextStyle(t => t.FontSize(8.5f).FontFamily("Lato"));

            page.Header().BorderBottom(1).PaddingBottom(4).Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text(subtitle).FontSize(12).Bold();
                    col.Item().Text($"{c.Name} · IČO {c.Ico} · DIČ {c.Dic}").FontSize(8.5f);
                });
                row.ConstantItem(220).AlignRight().Column(col =>
                {
                    col.Item().Text("zostavená k " + FormatDate(fs.To)).SemiBold();
                    col.Item().Text("obdobie " + FormatDate(fs.From) + " – " + FormatDate(fs.To));
                    col.Item().Text("(v celých eurách)").FontColor(Colors.Grey.Darken1);
                });
            });

            page.Footer().Row(row =>
            {
                row.RelativeItem().Text(footerNote).FontSize(7).FontColor(Colors.Grey.Darken1);
                row.ConstantItem(70).AlignRight().Text(t =>
                {
                    t.Span("Strana ").FontSize(7);
                    t.CurrentPageNumber().FontSize(7);
                    t.Span(" / ").FontSize(7);
                    t.TotalPages().FontSize(7);
                });
            });
        }

        // Adds the four pages in a fixed order: title, assets, liabilities, income statement.
        byte[] Doc()
        {
            var document = Document.Create(doc =>
            {
                // ---------- 1. titulná strana ----------
                doc.Page(page =>
                {
                    Base(page, title);
                    page.Content().PaddingTop(10).Column(col =>
                    {
                        col.Spacing(4);
                        // Označenie účtovnej závierky / účtovnej jednotky (zjednodušené rozloženie Úč POD)
                        col.Item().Row(r =>
                        {
                            r.RelativeItem().Column(x =>
                            {
                                x.Item().Text(t => { t.Span("Daňové identifikačné číslo: ").SemiBold(); t.Span(c.Dic); });
                                x.Item().Text(t => { t.Span("IČO: ").SemiBold(); t.Span(c.Ico); });
                                // Pads the first two NACE parts to two digits, so parts ("1", "2",
                                // "0") print as "01.02.0". The third part prints unchanged.
                                x.Item().Text(t => { t.Span("SK NACE: ").SemiBold(); t.Span($"{nace.Item1.PadLeft(2, '0')}.{nace.Item2.PadLeft(2, '0')}.{nace.Item3}"); });
                            });
                            r.RelativeItem().Column(x =>
                            {
                                x.Item().Text("Účtovná závierka").SemiBold();
                                // The statement is always marked as ordinary. The extraordinary
                                // and interim boxes are never ticked.
                                x.Item().Text($"{Checkbox(true)} riadna   {Checkbox(false)} mimoriadna   {Checkbox(false)} priebežná");
                                if (pod)
                                {
                                    x.Item().PaddingTop(2).Text("Účtovná jednotka").SemiBold();
                                    // Any UnitType other than exactly "Large", null included,
                                    // ticks the small box.
                                    x.Item().Text($"{Checkbox(c.UnitType != "Large")} malá   {Checkbox(c.UnitType == "Large")} veľká");
                                }
                            });
                            r.RelativeItem().Column(x =>
                            {
                                x.Item().Text(t => { t.Span("Za obdobie: ").SemiBold();
                                    t.Span($"od {fs.From:MM}/{fs.From.Year} do {fs.To:MM}/{fs.To.Year}"); });
                                x.Item().Text(t => { t.Span("Bezprostredne predchádzajúce obdobie: ").SemiBold();
                                    // Prints the previous period's month/year range only when
                                    // PreviousPeriodExists is true, and a dash otherwise.
                                    t.Span(fs.PreviousPeriodExists ? $"od {fs.PreviousFrom:MM}/{fs.PreviousFrom.Year} do {fs.PreviousTo:MM}/{fs.PreviousTo.Year}" : "–"); });
                            });
                        });
                        col.Item().PaddingTop(4).Text(t => { t.Span("Priložené súčasti účtovnej závierky: ").SemiBold();
                            t.Span($"{Checkbox(true)} Súvaha ({fs.FormBalance})   {Checkbox(true)} Výkaz ziskov a strát ({fs.FormIncome})   {Checkbox(true)} Poznámky ({(pod ? "Úč POD 3-01" : "Úč MÚJ 3-01")})"); });

                        bool first = true;
                        foreach (var (label, value) in IdentificationLines(fs, compiled))
                        {
                            col.Item().PaddingTop(first ? 6 : 0).Text(t => { t.Span(label + ": ").SemiBold(); t.Span(value); });
                            first = false;
                        }

                        col.Item().PaddingTop(14).Text("Podpisový záznam štatutárneho orgánu účtovnej jednotky alebo člena štatutárneho orgánu účtovnej jednotky alebo podpisový záznam fyzickej osoby, ktorá je účtovnou jednotkou:").FontSize(7.5f);
                        col.Item().PaddingTop(18).Text("…………………………………………………");

                        // Lists every check whose severity is not "ok": red for "error", orange
                        // for "warning", grey for any other value. The heading appears only when
                        // at least one such check exists.
                        var problems = fs.Checks.Where(x => x.Severity != "ok").ToList();
                        if (problems.Count > 0)
                        {
                            col.Item().PaddingTop(14).Text("Kontroly").SemiBold();
                            foreach (var x in problems)
                                col.Item().Text("• " + x.Code + ": " + x.Message).FontSize(7.5f)
                                    .FontColor(x.Severity == "error" ? Colors.Red.Darken2 : x.Severity == "warning" ? Colors.Orange.Darken2 : Colors.Grey.Darken2);
                        }
                    });
                });

                // ---------- 2. aktíva ----------
                doc.Page(page =>
                {
                    Base(page, "Súvaha " + fs.FormBalance + " – strana aktív");
                    page.Content().Column(col =>
                    {
                        // The POD asset table has four value columns. A null Gross or Correction
                        // is treated as 0 and therefore prints blank.
                        if (pod)
                        {
                            RenderRows(col, "STRANA AKTÍV – bežné účtovné obdobie (brutto, korekcia, netto) a bezprostredne predchádzajúce účtovné obdobie (netto)",
                                fs.Assets,
                                new[] { "Brutto 1", "Korekcia 2", "Netto 3", "Netto predch. 4" },
                                r => new[] { FormatCurrency(r.Gross ?? 0), FormatCurrency(r.Correction ?? 0), FormatCurrency(r.Current), FormatCurrency(r.Previous) });
                        }
                        else
                        {
                            RenderRows(col, "STRANA AKTÍV – netto bežné účtovné obdobie a bezprostredne predchádzajúce účtovné obdobie",
                                fs.Assets,
                                new[] { "Netto 1", "Netto 2" },
                                r => new[] { FormatCurrency(r.Current), FormatCurrency(r.Previous) });
                        }
                    });
                });

                // ---------- 3. pasíva ----------
                doc.Page(page =>
                {
                    Base(page, "Súvaha " + fs.FormBalance + " – strana pasív");
                    page.Content().Column(col =>
                    {
                        // Column numbers carry on from the asset side: 4 and 5 in POD, where
                        // assets use 1–4, and 3 and 4 in the micro layout.
                        RenderRows(col, "STRANA PASÍV – bežné účtovné obdobie a bezprostredne predchádzajúce účtovné obdobie",
                            fs.Liabilities,
                            pod ? new[] { "Bežné 4", "Predch. 5" } : new[] { "Bežné 3", "Predch. 4" },
                            r => new[] { FormatCurrency(r.Current), FormatCurrency(r.Previous) });
                    });
                });

                // ---------- 4. výkaz ziskov a strát ----------
                doc.Page(page =>
                {
                    Base(page, "Výkaz ziskov a strát " + fs.FormIncome);
                    page.Content().Column(col =>
                    {
                        RenderRows(col, "Skutočnosť – bežné účtovné obdobie a bezprostredne predchádzajúce účtovné obdobie",
                            fs.Income,
                            new[] { "Bežné 1", "Predch. 2" },
                            r => new[] { FormatCurrency(r.Current), FormatCurrency(r.Previous) });
                    });
                });
            });

            // Renders the whole document to a byte array in memory.
            return document.GeneratePdf();
        }

        return Doc();
    }

    // --- PDF tabuľky ---

    internal static string Checkbox(bool on) => on ? "[X]" : "[ ]";

    /// <summary>
    /// Gives every table cell a thin light-grey bottom border and small padding. It returns the
    /// container, so callers can chain alignment or indent before adding text.
    /// </summary>
    internal static IContainer TableCell(IContainer x) =>
        x.BorderBottom(.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(1.8f).PaddingHorizontal(3);

    /// <summary>Riadky výkazu ako tabuľka: označenie | položka | č.r. | stĺpce hodnôt.</summary>
    internal static void RenderRows(ColumnDescriptor col, string caption, IReadOnlyList<FsRowValue> rows,
                                    string[] headers, Func<FsRowValue, string[]> values)
    {
        // Draws a caption, then a table with fixed 44-pt and 34-pt columns, a flexible label
        // column and one 72-pt column per header. The values selector must return exactly one
        // string per header: the table places cells in sequence, so a different count shifts every
        // later cell.
        col.Item().PaddingTop(6).PaddingBottom(3).Text(caption).FontSize(10).SemiBold();
        col.Item().Table(t =>
        {
            t.ColumnsDefinition(cd =>
            {
                cd.ConstantColumn(44);   // označenie
                cd.RelativeColumn();     // položka
                cd.ConstantColumn(34);   // riadok
                // Adds one value column for each header string; the discard variable only counts
                // them.
                foreach (var _ in headers) cd.ConstantColumn(72);
            });
            t.Header(h =>
            {
                foreach (var x in new[] { "Označenie", "Položka", "Riadok" }.Concat(headers))
                    h.Cell().Background(Colors.Grey.Lighten3).BorderBottom(.75f).Padding(3).Text(x).SemiBold().FontSize(7.5f);
            });
            foreach (var row in rows)
            {
                // Rows at Level 0 and 1 print semibold, and deeper rows print in the regular
                // weight.
                bool bold = row.Level <= 1;
                var style = TextStyle.Default.FontSize(8);
                if (bold) style = style.SemiBold();

                void Cell(IContainer c, string text, TextStyle cellStyle) => c.Text(text).Style(cellStyle);

                Cell(TableCell(t.Cell()), row.Mark, style);
                // Indents the label 3 pt plus 8 pt for each level above 1. Level 3 gets 3 + 16 =
                // 19 pt, while levels 0 and 1 both get 3 pt.
                Cell(TableCell(t.Cell()).PaddingLeft(3 + Math.Max(0, row.Level - 1) * 8), row.Label, style);
                // Centres the row number and greys it, keeping the row's weight.
                Cell(TableCell(t.Cell()).AlignCenter(), row.Number, style.FontColor(Colors.Grey.Darken1));
                foreach (var v in values(row)) Cell(TableCell(t.Cell()).AlignRight(), v, style);
            }
        });
    }
}
