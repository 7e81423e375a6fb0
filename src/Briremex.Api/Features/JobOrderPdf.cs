/*
 * Builds the two A4 PDFs for a service job with QuestPDF: the check-in order, which confirms that
 * an item was received for repair, and the check-out settlement, which lists work and parts with
 * VAT totals. Both public render methods use the same page setup and the Header, Subject, Row and
 * Signatures helpers, format values through M, Q and Dt, and return the bytes from GeneratePdf.
 * The settlement sorts the job's lines once and reuses that list for the item table, the VAT recap
 * and the line count. The totals it prints come from the JobOrder itself and are not summed here.
 */
using System.Globalization;
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;

namespace Briremex.Api.Features;

/// <summary>Tlač zákazkového/likvidačného listu servisu — check-in (zákazkový list) a check-out (likvidačný
/// list). Hlavička (servis vs. zákazník), predmet opravy s VIN,
/// závada, termín, tabuľka prác+dielov a podpisy.</summary>
public static class JobOrderPdf
{
    /// <summary>
    /// All numbers and dates use sk-SK formatting, with a comma as the decimal separator and the
    /// culture's own group separator.
    /// </summary>
    static readonly CultureInfo Sk = CultureInfo.GetCultureInfo("sk-SK");

    /// <summary>
    /// Always two decimals followed by the euro sign, so 12.5m prints as "12,50 €".
    /// </summary>
    static string M(decimal v) => v.ToString("N2", Sk) + " €";
    /// <summary>
    /// Whole quantities print without decimals and any other quantity prints with three: 2m gives
    /// "2" and 0.25m gives "0,250".
    /// </summary>
    static string Q(decimal v) => v.ToString(v == decimal.Truncate(v) ? "N0" : "N3", Sk);
    /// <summary>
    /// Day and month print without leading zeros, and a null date prints as an en dash.
    /// </summary>
    static string Dt(DateOnly? d) => d?.ToString("d. M. yyyy", Sk) ?? "–";

    // ---- Zákazkový list (potvrdenie o prijatí do opravy) ----
    public static byte[] RenderOrder(JobOrder x, Company company, Partner? partner)
        => QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            // Everything inside the Create lambda only describes the layout; GeneratePdf at the
            // end lays it out and returns the PDF bytes.
            page.Size(PageSizes.A4);
            page.Margin(36);
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));
            page.Header().Element(h => Header(h, "ZÁKAZKOVÝ LIST", "potvrdenie o prijatí do opravy / servisu", x, company, partner));
            page.Content().PaddingTop(14).Column(col =>
            {
                col.Item().Element(e => Subject(e, x));
                col.Item().PaddingTop(10).Table(t =>
                {
                    // A fixed 130-point label column and a flexible value column, the same widths
                    // Subject uses, so both tables line up.
                    t.ColumnsDefinition(cd => { cd.ConstantColumn(130); cd.RelativeColumn(); });
                    Row(t, "Opis závady / požiadavka", x.Defect);
                    Row(t, "Sľúbený termín", Dt(x.PromisedAt));
                    // A missing estimate prints a dash instead of a price.
                    Row(t, "Predbežná cena s DPH", x.EstimatedPrice is { } e ? M(e) : "–");
                    // The note row appears only for a non-null note, so an empty string still adds
                    // an empty row.
                    if (x.Note is { } n) Row(t, "Poznámka", n);
                });
                col.Item().PaddingTop(14).Text("Zákazník potvrdzuje odovzdanie uvedeného predmetu do opravy a súhlasí s predbežnou cenou; servis potvrdzuje jeho prevzatie. Konečná cena bude vyúčtovaná podľa likvidačného listu (skutočne vykonané práce a použité diely).")
                    .FontSize(8.5f).FontColor(Colors.Grey.Darken1);
                col.Item().PaddingTop(36).Element(e => Signatures(e, "prevzal (servis)", "odovzdal (zákazník)"));
            });
            // CurrentPageNumber and TotalPages are filled in at layout time, so a two-page
            // document reads "strana 1 / 2" and "strana 2 / 2".
            page.Footer().AlignCenter().Text(t =>
            {
                t.Span("Zákazkový list " + x.Number + " · strana ");
                t.CurrentPageNumber();
                t.Span(" / ");
                t.TotalPages();
            });
        })).GeneratePdf();

    // ---- Likvidačný list (vyúčtovanie po oprave) ----
    public static byte[] RenderSettlement(JobOrder x, Company company, Partner? partner)
    {
        // Sorting by LineNo makes the table follow line numbers whatever the collection order;
        // ToList materialises it once for the VAT summary, the table and the count.
        var lines = x.Lines.OrderBy(l => l.LineNo).ToList();
        // Each summary row supplies Rate, Net, Vat and Gross; an empty result hides the recap
        // block.
        var vat = JobOrders.VatSummary(lines);
        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(36);
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));
            page.Header().Element(h => Header(h, "LIKVIDAČNÝ LIST", $"k zákazkovému listu č. {x.Number}", x, company, partner));
            page.Content().PaddingTop(14).Column(col =>
            {
                col.Item().Element(e => Subject(e, x));
                col.Item().PaddingTop(10).Table(t =>
                {
                    t.ColumnsDefinition(cd => { cd.ConstantColumn(130); cd.RelativeColumn(); });
                    Row(t, "Opis závady / požiadavka", x.Defect);
                    Row(t, "Výsledok opravy", x.Resolution ?? "–");
                    // Both dates share one row, and each missing one becomes a dash, so nothing
                    // set gives "– / –".
                    Row(t, "Ukončené / vydané", Dt(x.CompletedAt) + " / " + Dt(x.IssuedAt));
                    // The invoice row is added only when an invoice number exists.
                    if (x.InvoiceNumber is { } inv) Row(t, "Vyúčtované faktúrou", inv);
                });

                col.Item().PaddingTop(12).Text("Vykonané práce a použité diely").SemiBold();
                col.Item().PaddingTop(4).Table(t =>
                {
                    // Nine columns here must match the nine header entries and the nine cells
                    // added per line, because the table fills cells in sequence and any mismatch
                    // shifts later cells into the wrong columns.
                    t.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(22);  // #
                        cd.ConstantColumn(40);  // typ
                        cd.RelativeColumn(5);   // popis
                        cd.ConstantColumn(34);  // MJ
                        cd.RelativeColumn(1.4f);// množstvo
                        cd.RelativeColumn(1.6f);// cena/MJ
                        cd.ConstantColumn(34);  // DPH
                        cd.RelativeColumn(1.8f);// základ
                        cd.RelativeColumn(1.8f);// spolu
                    });
                    t.Header(h =>
                    {
                        // The boolean in each tuple right-aligns the headers of the numeric
                        // columns.
                        foreach (var (head, right) in new[]{ ("#", false), ("Druh", false), ("Popis", false), ("MJ", false), ("Množstvo", true),
                            ("Cena/MJ", true), ("DPH", true), ("Základ", true), ("Spolu", true) })
                        {
                            var cellHeader = h.Cell().BorderBottom(1)
                                .PaddingVertical(3);
                            (right ? cellHeader.AlignRight() : cellHeader)
                                .Text(head).FontSize(8.5f).SemiBold();
                        }
                    });
                    // Each line adds exactly nine cells, in column order.
                    foreach (var l in lines)
                    {
                        t.Cell().BorderBottom(.25f)
                            .PaddingVertical(2).Text(l.LineNo.ToString(CultureInfo.InvariantCulture)).FontColor(Colors.Grey.Darken1);
                        t.Cell().BorderBottom(.25f)
                            .PaddingVertical(2).Text(JobOrders.KindLabels[l.Kind]).FontSize(8.5f);
                        t.Cell().BorderBottom(.25f)
                            .PaddingVertical(2).Text(l.Description);
                        t.Cell().BorderBottom(.25f)
                            .PaddingVertical(2).Text(l.Unit);
                        t.Cell().BorderBottom(.25f)
                            .PaddingVertical(2).AlignRight().Text(Q(l.Quantity));
                        t.Cell().BorderBottom(.25f)
                            .PaddingVertical(2).AlignRight().Text(M(l.UnitPrice));
                        t.Cell().BorderBottom(.25f)
                            .PaddingVertical(2).AlignRight().Text(l.VatRate.ToString("N0", Sk) + " %");
                        t.Cell().BorderBottom(.25f)
                            .PaddingVertical(2).AlignRight().Text(M(l.Net));
                        t.Cell().BorderBottom(.25f)
                            .PaddingVertical(2).AlignRight().Text(M(l.Gross));
                    }
                    // With no lines, one cell spans all nine columns and shows a placeholder.
                    if (lines.Count == 0) t.Cell().ColumnSpan(9).PaddingVertical(6).Text("Likvidačný list zatiaľ nemá žiadny riadok prác ani dielov.").FontColor(Colors.Grey.Darken1);
                });

                // The left part takes the remaining width for the VAT recap, and the right part is
                // a fixed 200 points for the totals.
                col.Item().PaddingTop(10).Row(row =>
                {
                    row.RelativeItem().Column(v =>
                    {
                        // Without summary rows the left column stays empty but still keeps its
                        // width.
                        if (vat.Count > 0)
                        {
                            v.Item().Text("Rekapitulácia DPH").FontSize(8.5f).SemiBold();
                            v.Item().Table(t =>
                            {
                                t.ColumnsDefinition(cd => { cd.ConstantColumn(50); cd.ConstantColumn(80); cd.ConstantColumn(80); cd.ConstantColumn(80); });
                                t.Header(h =>
                                {
                                    h.Cell().BorderBottom(.5f).Text("Sadzba").FontSize(8);
                                    h.Cell().BorderBottom(.5f).AlignRight().Text("Základ").FontSize(8);
                                    h.Cell().BorderBottom(.5f).AlignRight().Text("DPH").FontSize(8);
                                    h.Cell().BorderBottom(.5f).AlignRight().Text("Spolu").FontSize(8);
                                });
                                foreach (var r in vat)
                                {
                                    t.Cell()
                                        .PaddingVertical(1).Text(r.Rate.ToString("N0", Sk) + " %");
                                    t.Cell()
                                        .PaddingVertical(1).AlignRight().Text(M(r.Net));
                                    t.Cell()
                                        .PaddingVertical(1).AlignRight().Text(M(r.Vat));
                                    t.Cell()
                                        .PaddingVertical(1).AlignRight().Text(M(r.Gross));
                                }
                            });
                        }
                    });
                    row.ConstantItem(200).AlignRight().Column(v =>
                    {
                        // TotalNet, TotalVat and TotalGross are read from the job order and not
                        // recomputed from lines or vat.
                        v.Item().Text("Základ dane: " + M(x.TotalNet));
                        v.Item().Text("DPH: " + M(x.TotalVat));
                        v.Item().PaddingTop(2).Text("Celkom: " + M(x.TotalGross)).FontSize(12).Bold();
                        // The acceptance-time estimate is repeated under the total for comparison.
                        if (x.EstimatedPrice is { } est) v.Item().Text("predbežná cena pri prijatí " + M(est)).FontSize(8).FontColor(Colors.Grey.Darken1);
                        v.Item().Text($"{lines.Count} riadkov").FontSize(8).FontColor(Colors.Grey.Darken1);
                    });
                });
                // The note follows the totals and appears only when it is non-null.
                if (x.Note is { } note) col.Item().PaddingTop(8).Text(note);
                col.Item().PaddingTop(36).Element(e => Signatures(e, "vykonal (servis)", "prevzal (zákazník)"));
            });
            page.Footer().AlignCenter().Text(t =>
            {
                t.Span("Likvidačný list " + x.Number + " · strana ");
                t.CurrentPageNumber();
                t.Span(" / ");
                t.TotalPages();
            });
        })).GeneratePdf();
    }

    // ---- spoločná časť ----
    static void Header(IContainer container, string title, string subtitle, JobOrder x, Company company, Partner? partner)
        => container.Column(col =>
        {
            // The top row puts the title block on the left and a fixed 220-point supplier block on
            // the right, and the customer block follows below.
            col.Item().Row(row =>
            {
                row.RelativeItem().Column(h =>
                {
                    h.Item().Text(title).FontSize(18).Bold();
                    h.Item().Text(subtitle).FontColor(Colors.Grey.Darken1);
                    h.Item().PaddingTop(2).Text("Číslo: " + x.Number).FontSize(12).SemiBold();
                    // The promised date is appended only when PromisedAt is set.
                    h.Item().Text("Prijaté: " + Dt(x.ReceivedAt) + (x.PromisedAt is null ? "" : " · Termín: " + Dt(x.PromisedAt)));
                    h.Item().Text("Stav: " + JobOrders.StatusLabels[x.Status]).FontColor(Colors.Grey.Darken1);
                });
                row.ConstantItem(220).Column(h =>
                {
                    h.Item().Text("Servis (dodávateľ)").FontSize(8).FontColor(Colors.Grey.Darken1);
                    h.Item().Text(company.Name).Bold();
                    // Trim strips the leftover separators, so an empty street turns ", Zip City"
                    // into "Zip City" and an all-empty address into an empty line.
                    h.Item().Text($"{company.Street}, {company.Zip} {company.City}".Trim(' ', ','));
                    // IČO and DIČ always print, even when empty, while IČ DPH appears only when it
                    // is non-empty.
                    h.Item().Text($"IČO: {company.Ico}  DIČ: {company.Dic}" + (string.IsNullOrEmpty(company.IcDph) ? "" : "  IČ DPH: " + company.IcDph));
                    if (!string.IsNullOrEmpty(company.Phone)) h.Item().Text("Tel.: " + company.Phone);
                });
            });
            col.Item().PaddingTop(10).Column(p =>
            {
                p.Item().Text("Zákazník").FontSize(8).FontColor(Colors.Grey.Darken1);
                // The customer name comes from the job order, so it prints even when partner is
                // null.
                p.Item().Text(x.PartnerName).Bold();
                if (partner is not null)
                {
                    var addr = $"{partner.Street}, {partner.Zip} {partner.City}".Trim(' ', ',');
                    // The address line is skipped when nothing is left after trimming.
                    if (addr.Length > 0) p.Item().Text(addr);
                    // Each identifier is added only when non-empty; the final Trim removes the
                    // leading spaces left when IČO is missing.
                    var ids = ((string.IsNullOrEmpty(partner.Ico) ? "" : "IČO: " + partner.Ico) +
                               (string.IsNullOrEmpty(partner.Dic) ? "" : "  DIČ: " + partner.Dic) +
                               (string.IsNullOrEmpty(partner.IcDph) ? "" : "  IČ DPH: " + partner.IcDph)).Trim();
                    if (ids.Length > 0) p.Item().Text(ids);
                }
                // Blank values are dropped before joining, and the job's phone takes priority over
                // the partner's phone; a name plus the partner email gives "name · email".
                var contact = string.Join(" · ", new[] { x.ContactName, x.ContactPhone ?? partner?.Phone, partner?.Email }
                    .Where(s => !string.IsNullOrWhiteSpace(s)));
                if (contact.Length > 0) p.Item().Text("Kontakt: " + contact);
            });
        });

    static void Subject(IContainer container, JobOrder x)
        => container.Table(t =>
        {
            t.ColumnsDefinition(cd => { cd.ConstantColumn(130); cd.RelativeColumn(); });
            // The subject description is the only value shown semi-bold in this table.
            Row(t, "Predmet opravy", x.SubjectDescription, bold: true);
            Row(t, "Výrobné číslo / VIN", x.SerialNumber ?? "–");
        });

    /// <summary>
    /// Each call adds exactly two cells, so it only fits two-column tables like those above.
    /// </summary>
    static void Row(TableDescriptor t, string label, string value, bool bold = false)
    {
        t.Cell().BorderBottom(.25f).PaddingVertical(3).Text(label).FontSize(8.5f).FontColor(Colors.Grey.Darken1);
        var v = t.Cell().BorderBottom(.25f).PaddingVertical(3).Text(value);
        if (bold) v.SemiBold();
    }

    static void Signatures(IContainer container, string left, string right)
        => container.Row(row =>
        {
            // Two equal flexible columns separated by a 20-point gap, with the right signature
            // aligned to the page edge.
            row.RelativeItem().Column(s => { s.Item().Text("______________________________"); s.Item().Text(left).FontSize(8).FontColor(Colors.Grey.Darken1); });
            row.ConstantItem(20);
            row.RelativeItem().AlignRight().Column(s => { s.Item().Text("______________________________"); s.Item().Text(right).FontSize(8).FontColor(Colors.Grey.Darken1); });
        });
}
