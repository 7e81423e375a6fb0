/*
 * Renders the single-entry statements as a three-page A4 PDF. The pages are a cover sheet with
 * company and period details, a statement with one amount column, and a statement with previous
 * and current columns. Each page calls Frame for the same header and footer. Field rows skip blank
 * values, and the Table, Header and Cell helpers lay out and style the rows. The two formatting
 * helpers turn null dates and amounts into empty text.
 */
using System.Globalization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace Briremex.Api.Features.SingleEntry;

public static class SingleEntryStatementsPdf
{
    /// <summary>
    /// Dates and amounts use Slovak formatting, which sets the amount group separator.
    /// </summary>
    private static readonly CultureInfo Slovak = CultureInfo.GetCultureInfo("sk-SK");

    /// <summary>
    /// Vytlačiteľná forma závierky s výkazmi Úč FO 1-01 a 2-01.
    /// </summary>
    public static byte[] Render(SingleEntryStatementsDto report)
    {
        var company = report.Company;

        // The pages are emitted in the order they are declared, and GeneratePdf returns the
        // finished document as a byte array.
        return Document.Create(doc =>
        {
            doc.Page(page =>
            {
                Frame(page, "Účtovná závierka", "Úč FO", report);
                page.Content().PaddingTop(22).Column(column =>
                {
                    column.Spacing(8);
                    column.Item().Text("Riadna účtovná závierka v jednoduchom účtovníctve").Bold().FontSize(14);
                    column.Item().Text("Ku dňu " + Date(report.To));
                    column.Item().PaddingVertical(8).LineHorizontal(1).LineColor(Colors.Grey.Lighten2);
                    Field(column, "Obchodné meno", company.Name);
                    // Street and "Zip City" are joined with a comma after blanks are filtered out.
                    // If both zip and city are empty, the second part is the single space " ",
                    // which the filter drops, so no trailing comma appears.
                    Field(column, "Miesto podnikania",
                        string.Join(", ", new[] { company.Street, company.Zip + " " + company.City }.Where(s => !string.IsNullOrWhiteSpace(s))));
                    Field(column, "DIČ", company.Dic);
                    Field(column, "IČO", company.Ico);
                    Field(column, "SK NACE", company.SkNace);
                    Field(column, "Telefón", company.Phone);
                    Field(column, "E-mail", company.Email);
                    column.Item().PaddingVertical(8).LineHorizontal(1).LineColor(Colors.Grey.Lighten2);
                    Field(column, "Účtovné obdobie", Date(report.From) + " – " + Date(report.To));
                    // The previous-period row appears only when PreviousFrom is set. A missing
                    // PreviousTo would print as an empty date.
                    if (report.PreviousFrom.HasValue)
                    {
                        Field(column, "Bezprostredne predchádzajúce obdobie", Date(report.PreviousFrom) + " – " + Date(report.PreviousTo));
                    }
                    Field(column, "Zostavená dňa", Date(report.Input.CompiledOn));
                    column.Item().PaddingTop(16).Text("Súčasti účtovnej závierky").Bold();
                    column.Item().Text("Výkaz o príjmoch a výdavkoch (Úč FO 1-01)");
                    column.Item().Text("Výkaz o majetku a záväzkoch (Úč FO 2-01)");
                    // A short rule with caption space above it gives room for a handwritten
                    // signature.
                    column.Item().PaddingTop(44).Width(235).LineHorizontal(0.5f);
                    column.Item().Text("Podpisový záznam fyzickej osoby, ktorá je účtovnou jednotkou").FontSize(8);
                });
            });

            doc.Page(page =>
            {
                Frame(page, "Výkaz o príjmoch a výdavkoch", "Úč FO 1-01", report);
                page.Content().PaddingTop(18).Column(column =>
                {
                    // With comparative false, the table has three columns: number, label and
                    // current period.
                    Table(column, report.IncomeExpenses, comparative: false);
                });
            });

            doc.Page(page =>
            {
                Frame(page, "Výkaz o majetku a záväzkoch", "Úč FO 2-01", report);
                page.Content().PaddingTop(18).Column(column =>
                {
                    // With comparative true, a previous-period column is inserted before the
                    // current one, giving four columns.
                    Table(column, report.AssetsLiabilities, comparative: true);
                });
            });
        }).GeneratePdf();
    }

    /// <summary>Hlavička a päta výkazových listov Úč FO 1-01/2-01.</summary>
    private static void Frame(PageDescriptor page, string title, string form, SingleEntryStatementsDto report)
    {
        // Page size, margin and default font are set here, so every page that calls Frame shares
        // the same layout.
        page.Size(PageSizes.A4);
        page.Margin(32);
        page.DefaultTextStyle(t => t.FontFamily("Lato").FontSize(10));

        page.Header().BorderBottom(1).PaddingBottom(10).Column(header =>
        {
            header.Item().Row(r =>
            {
                r.RelativeItem().Text(title).FontSize(18).Bold();
                r.ConstantItem(80).AlignRight().Text(form).SemiBold();
            });
            header.Item().PaddingTop(5).Text(report.Company.Name + "  ·  DIČ " + report.Company.Dic);
            header.Item().Text($"Od {Date(report.From)} do {Date(report.To)}   ·   v celých eurách").FontSize(9);
        });

        page.Footer().BorderTop(0.5f).PaddingTop(6).Row(r =>
        {
            r.RelativeItem().Text("Účtovná závierka v jednoduchom účtovníctve   ·   UZFOv14").FontSize(8);
            // The footer prints the current page over the total, for example "2 / 3".
            r.ConstantItem(70).AlignRight().Text(t =>
            {
                t.CurrentPageNumber();
                t.Span(" / ");
                t.TotalPages();
            });
        });
    }

    private static void Field(ColumnDescriptor column, string label, string? value)
    {
        // Blank or missing values are omitted entirely, so no empty label row is printed.
        if (string.IsNullOrWhiteSpace(value)) return;
        column.Item().Row(r =>
        {
            r.ConstantItem(186).Text(label).FontColor(Colors.Grey.Darken2);
            r.RelativeItem().Text(value).SemiBold();
        });
    }

    /// <summary>
    /// Column definitions, header cells and row cells must match in count and order for the same
    /// comparative flag. An extra or missing cell would shift every following value into the wrong
    /// column.
    /// </summary>
    private static void Table(ColumnDescriptor column, IReadOnlyList<SingleEntryStatementRow> rows, bool comparative)
    {
        column.Item().Table(t =>
        {
            t.ColumnsDefinition(cols =>
            {
                cols.ConstantColumn(31);
                cols.RelativeColumn();
                if (comparative) cols.ConstantColumn(92);
                cols.ConstantColumn(92);
            });
            t.Header(h =>
            {
                Header(h.Cell(), "R.");
                Header(h.Cell(), "Položka");
                if (comparative) Header(h.Cell(), "Predchádzajúce obdobie", right: true);
                Header(h.Cell(), "Bežné obdobie", right: true);
            });
            foreach (var row in rows)
            {
                // Rows flagged as Total get a shaded background and semi-bold text in every cell.
                Cell(t.Cell(), row.Number, row.Total);
                Cell(t.Cell(), row.Label, row.Total);
                if (comparative) Cell(t.Cell(), Amount(row.Previous), row.Total, right: true);
                Cell(t.Cell(), Amount(row.Current), row.Total, right: true);
            }
        });
    }

    private static void Header(IContainer area, string text, bool right = false)
    {
        IContainer c = area.Background(Colors.Grey.Darken3).Padding(5);
        (right ? c.AlignRight() : c).Text(text).FontColor(Colors.White).FontSize(9).SemiBold();
    }

    private static void Cell(IContainer area, string value, bool total, bool right = false)
    {
        // The background is applied before border and padding, so the shading fills the whole
        // cell.
        IContainer c = (total ? area.Background(Colors.Grey.Lighten3) : area)
            .BorderBottom(0.4f).BorderColor(Colors.Grey.Lighten2).Padding(4);
        TextBlockDescriptor t = (right ? c.AlignRight() : c).Text(value).FontSize(9);
        if (total) t.SemiBold();
    }

    /// <summary>
    /// Null dates print as empty text, and other dates print as day.month.year.
    /// </summary>
    private static string Date(DateOnly? date) => date?.ToString("dd.MM.yyyy", Slovak) ?? "";
    /// <summary>
    /// N0 prints whole euros with Slovak digit grouping, so 1234.4 prints as "1 234". Null prints
    /// as empty.
    /// </summary>
    private static string Amount(decimal? value) => value?.ToString("N0", Slovak) ?? "";
}
