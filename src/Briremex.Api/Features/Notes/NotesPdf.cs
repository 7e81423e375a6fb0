/*
 * Builds an A4 PDF of accounting notes for one company and period and returns its bytes. The first
 * page section is a title page with an identification table and a contents list. The second
 * section flows every article's items across as many pages as needed, with a running header and a
 * numbered footer. NotesTemplate supplies the article and item structure for the document's unit
 * type. Stored document items, matched by key, supply the text, options JSON, table rows and
 * notes. NotesEndpoints decides which items have content and parses table rows.
 */
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using QuestPDF.Helpers;
using System.Globalization;
using System.Text.Json;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Notes;

/// <summary>
/// Renderovanie poznámok do PDF — portrait A4.
/// </summary>
public static class NotesPdf
{
    public static byte[] Render(NotesDocument doc, Company company, FiscalYear? fy)
    {
        var sk = CultureInfo.GetCultureInfo("sk-SK");
        var articles = NotesTemplate.Articles(doc.UnitType);
        var items = NotesTemplate.Items(doc.UnitType).ToList();
        // Without a fiscal year the period falls back to the calendar year of doc.Year; for
        // example, 2024 gives 1. 1. 2024 to 31. 12. 2024.
        var from = fy?.From ?? new DateOnly(doc.Year, 1, 1);
        var to = fy?.To ?? new DateOnly(doc.Year, 12, 31);

        // Formats with two decimals using Slovak separators, so 1234.5 prints as 1 234,50 with a
        // decimal comma.
        string Num(decimal v) => v.ToString("N2", sk);

        // A number is reformatted only for numeric columns; otherwise its raw JSON text is shown.
        // A string that parses with the invariant culture becomes formatted in a numeric column,
        // for example "1234.5" becomes 1 234,50, and any other string prints unchanged. Null,
        // arrays and objects print as empty.
        string JStr(JsonElement v, bool number) => v.ValueKind switch
        {
            JsonValueKind.Number => number ? Num(v.GetDecimal()) : v.GetRawText(),
            JsonValueKind.String => number && decimal.TryParse(v.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var n) ? Num(n) : (v.GetString() ?? ""),
            JsonValueKind.True => "áno",
            JsonValueKind.False => "nie",
            _ => ""
        };

        // Each of the two page definitions below is a section that QuestPDF spreads over as many
        // physical pages as its content needs.
        return QuestPDF.Fluent.Document.Create(c =>
        {
            c.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(40);
                page.DefaultTextStyle(t => t.FontSize(10).FontFamily("Lato"));

                page.Content().Column(col =>
                {
                    col.Item().AlignCenter().Text("POZNÁMKY").Bold().FontSize(20);
                    col.Item().AlignCenter().Text($"individuálnej účtovnej závierky zostavenej k {to:d. M. yyyy}").FontSize(12);
                    col.Item().AlignCenter().PaddingBottom(18).Text(NotesTemplate.FormCode(doc.UnitType)).FontSize(10).FontColor(Colors.Grey.Darken1);

                    // Each call appends two cells, which fill one row of the two-column table, so
                    // the order of calls sets the row order.
                    static void KeyVal(string k, string v, ref TableDescriptor t)
                    {
                        t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(4).Text(k).SemiBold();
                        t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(4).Text(v);
                    }

                    col.Item().Table(t =>
                    {
                        t.ColumnsDefinition(cd =>
                        {
                            cd.ConstantColumn(190);
                            cd.RelativeColumn();
                        });
                        KeyVal("Účtovná jednotka", company.Name, ref t);
                        KeyVal("Sídlo", $"{company.Street}, {company.Zip} {company.City}", ref t);
                        KeyVal("IČO", company.Ico, ref t);
                        KeyVal("DIČ", company.Dic, ref t);
                        // Only SK NACE is omitted when blank; every other field prints even if it
                        // is empty.
                        if (!string.IsNullOrWhiteSpace(company.SkNace)) KeyVal("SK NACE", company.SkNace, ref t);
                        KeyVal("Veľkostná skupina", NotesTemplate.UnitLabel(doc.UnitType), ref t);
                        KeyVal("Účtovné obdobie", $"od {from:d. M. yyyy} do {to:d. M. yyyy}", ref t);
                        // The previous period is taken as the year ending the day before the
                        // current start; for example, a start of 1. 7. 2024 gives 1. 7. 2023 to
                        // 30. 6. 2024.
                        KeyVal("Bezprostredne predchádzajúce obdobie",
                            $"od {from.AddYears(-1):d. M. yyyy} do {from.AddDays(-1):d. M. yyyy}", ref t);
                        // The label comes from the "reason" item's options, a JSON list of
                        // strings. The strings are joined, the " účtovná závierka" suffix is
                        // dropped, and the result is lowercased, so ["Riadna účtovná závierka"]
                        // becomes "riadna". Without that item the default stays "riadna".
                        var reasons = doc.Items.FirstOrDefault(i => i.Key == "reason")?.OptionsJson;
                        string reasonLbl = "riadna";
                        if (reasons is not null)
                        {
                            var arr = JsonSerializer.Deserialize<List<string>>(reasons) ?? [];
                            reasonLbl = string.Join(", ", arr).Replace(" účtovná závierka", "").ToLowerInvariant();
                        }
                        KeyVal("Účtovná závierka", reasonLbl, ref t);
                        // The compilation date is the day the PDF is rendered, not a value stored
                        // on the document.
                        KeyVal("Zostavená dňa", DateTime.Today.ToString("d. M. yyyy", sk), ref t);
                        KeyVal("Schválená dňa", "____________", ref t);
                    });

                    col.Item().PaddingTop(24).Text("Obsah").Bold();
                    // An article is listed when the template has items for it, even if all of
                    // those items are later skipped on the content pages.
                    foreach (var a in articles)
                    {
                        if (items.Any(i => i.Article == a.Code))
                            col.Item().Text($"Čl. {a.Code}  {a.Title}");
                    }
                    col.Item().PaddingTop(40).Row(row =>
                    {
                        row.RelativeItem().Text("Podpisový záznam štatutárneho orgánu:");
                        row.RelativeItem().AlignRight().Text("______________________________");
                    });
                });
            });

            c.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(36);
                page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));

                page.Header().Row(row =>
                {
                    row.RelativeItem().Text($"{company.Name} · IČO {company.Ico}").FontColor(Colors.Grey.Darken1);
                    row.RelativeItem().AlignRight().Text($"Poznámky k účtovnej závierke k {to:d. M. yyyy}").FontColor(Colors.Grey.Darken1);
                });

                page.Content().PaddingTop(8).Column(col =>
                {
                    foreach (var a in articles)
                    {
                        // The same template filter as the contents list, so an article heading can
                        // print even when each of its items is then skipped.
                        var its = items.Where(i => i.Article == a.Code).ToList();
                        if (its.Count == 0) continue;

                        col.Item().PaddingTop(10).Text($"Čl. {a.Code}  {a.Title}").Bold().FontSize(12);

                        foreach (var tpl in its)
                        {
                            var item = doc.Items.FirstOrDefault(i => i.Key == tpl.Key);
                            // A template item with no stored item counts as not applicable =
                            // false, so it appears only if HasContent reports content for it.
                            var isNA = item?.State == NotesItemState.NoContent;
                            var hasContent = NotesEndpoints.HasContent(tpl, item);
                            // Not-applicable items print only when the document asks for empty
                            // items. Other items print when they have content or at least a note.
                            if (isNA && !doc.PrintEmptyItems) continue;
                            if (!isNA && !hasContent && item?.Note is null) continue;

                            col.Item().PaddingTop(6).Text(tpl.Title).SemiBold();
                            if (isNA)
                            {
                                // A not-applicable item shows its own note or a default sentence.
                                // It then skips the content and the note below, so the note is not
                                // printed twice.
                                col.Item().Text(item?.Note ?? "Účtovná jednotka nemá náplň pre túto položku.")
                                   .Italic().FontColor(Colors.Grey.Darken1);
                                continue;
                            }

                            if (tpl.Kind == NotesKind.Text && item?.Text is not null)
                                col.Item().Text(item.Text);

                            if (tpl.Kind == NotesKind.Options && item?.OptionsJson is not null)
                            {
                                // Each string in the stored list is printed with a checked box.
                                var arr = JsonSerializer.Deserialize<List<string>>(item.OptionsJson) ?? [];
                                foreach (var o in arr)
                                    col.Item().Text("☒ " + o);
                            }

                            // A table needs both stored rows and at least one defined column;
                            // otherwise nothing is drawn for it.
                            if (tpl.Kind == NotesKind.Table && item?.RowsJson is not null && tpl.Columns is { Length: > 0 })
                            {
                                var rows = NotesEndpoints.Rows(item.RowsJson);
                                col.Item().PaddingTop(2).Table(t =>
                                {
                                    t.ColumnsDefinition(cd =>
                                    {
                                        foreach (var c in tpl.Columns)
                                        {
                                            // Numeric columns get a fixed 72 pt width. The other
                                            // columns share the rest of the width in proportion to
                                            // Width, with a minimum of 1.
                                            if (c.Number) cd.ConstantColumn(72);
                                            else cd.RelativeColumn(Math.Max(1, c.Width));
                                        }
                                    });
                                    t.Header(h =>
                                    {
                                        foreach (var c in tpl.Columns)
                                        {
                                            var cell = h.Cell().Background(Colors.Grey.Lighten3)
                                                .BorderBottom(0.75f).Padding(3);
                                            (c.Number ? cell.AlignRight() : cell).Text(c.Label).SemiBold().FontSize(8);
                                        }
                                    });
                                    // One cell is added per column in column order, so the table
                                    // wraps into the next row. A key missing from a row gives an
                                    // empty cell, which keeps the columns aligned.
                                    foreach (var row in rows)
                                    {
                                        foreach (var c in tpl.Columns)
                                        {
                                            var cell = t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).Padding(3);
                                            string val = row.TryGetValue(c.Key, out var v) ? JStr(v, c.Number) : "";
                                            (c.Number ? cell.AlignRight() : cell).Text(val).FontSize(8.5f);
                                        }
                                    }

                                    // The totals row appears only if some column is marked Total.
                                    // Every column still gets a bordered cell so the row stays
                                    // aligned; non-total cells are blank except the first, which
                                    // holds "Spolu".
                                    if (tpl.Columns.Any(cdef => cdef.Total))
                                    {
                                        foreach (var cdef in tpl.Columns)
                                        {
                                            var cell = t.Cell().BorderTop(0.75f).Padding(3);
                                            if (cdef.Total)
                                            {
                                                // Values that are not numeric count as zero; for
                                                // example, 10, "2.5" and "x" sum to 12.5 and print
                                                // as 12,50.
                                                var sum = rows.Sum(r => r.TryGetValue(cdef.Key, out var v) ? ToDecimal(v) : 0m);
                                                cell.AlignRight().Text(Num(sum)).Bold().FontSize(8.5f);
                                            }
                                            else if (cdef == tpl.Columns[0])
                                            {
                                                // prvý stĺpec nesie slovo "Spolu"
                                                cell.Text("Spolu").Bold().FontSize(8.5f);
                                            }
                                        }
                                    }
                                });
                            }

                            // For applicable items the note follows whatever content was rendered.
                            if (item?.Note is not null)
                                col.Item().PaddingTop(2).Text(item.Note).Italic().FontColor(Colors.Grey.Darken2);
                        }
                    }
                });

                // The page number and total pages count across both sections, so the title page is
                // page 1.
                page.Footer().AlignCenter().Text(t =>
                {
                    t.Span("Strana ");
                    t.CurrentPageNumber();
                    t.Span(" / ");
                    t.TotalPages();
                });
            });
        }).GeneratePdf();
    }

    /// <summary>
    /// Reads a JSON number directly or parses a string with the invariant culture. Any other kind,
    /// and any unparsable string, yields 0.
    /// </summary>
    internal static decimal ToDecimal(JsonElement v) => v.ValueKind == JsonValueKind.Number ? v.GetDecimal() : (v.ValueKind == JsonValueKind.String && decimal.TryParse(v.GetString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0m);
}
