/*
 * Renders an offset agreement between the company and a partner as an A4 PDF and returns its
 * bytes. The agreement's lines are split into receivables and payables, and each group gets its
 * own table with outstanding and offset amounts. Below the tables come the agreed total, any
 * balance left to either party, an optional note and two signature blocks. Money and date text
 * both use Slovak culture formatting through local helpers.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;

namespace Briremex.Api.Features;

/// <summary>Dohoda o vzájomnom započítaní — 2-stranová zmluva s tabuľkami pohľadávok a záväzkov.</summary>
public static class OffsetAgreementPdf
{
    public static byte[] Render(OffsetAgreement a, Company company, Partner? partner)
    {
        var sk = System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
        // Lines with no due date sort after every dated line because null maps to
        // DateOnly.MaxValue; lines with the same due date are ordered by document number.
        var rec = a.Lines.Where(l => l.Side == OffsetSide.Receivable)
            .OrderBy(l => l.DueDate ?? DateOnly.MaxValue).ThenBy(l => l.DocumentNumber).ToList();
        var pay = a.Lines.Where(l => l.Side == OffsetSide.Payable)
            .OrderBy(l => l.DueDate ?? DateOnly.MaxValue).ThenBy(l => l.DocumentNumber).ToList();
        // These outstanding sums are compared with the agreed total further down to work out what
        // each party still has left after the offset.
        var recOut = rec.Sum(l => l.Outstanding);
        var payOut = pay.Sum(l => l.Outstanding);

        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(QuestPDF.Helpers.PageSizes.A4);
            page.Margin(40);
            page.DefaultTextStyle(t => t.FontSize(10).FontFamily("Lato"));

            page.Header().Column(col =>
            {
                col.Item().Text("Dohoda o vzájomnom započítaní pohľadávok a záväzkov").Bold().FontSize(16);
                // A suffix is added to the number and date line unless the agreement status is
                // Posted, so unposted agreements are visibly marked.
                col.Item().Text($"číslo {a.Number} · uzatvorená dňa {Date(a.Date)}" +
                                (a.Status == OffsetAgreementStatus.Posted ? "" : " · návrh")).FontColor(Colors.Grey.Darken1);
            });

            page.Content().PaddingTop(16).Column(col =>
            {
                col.Item().Row(row =>
                {
                    row.RelativeItem().Column(pP =>
                    {
                        pP.Item().Text("Zmluvná strana 1").FontSize(8).FontColor(Colors.Grey.Darken1);
                        pP.Item().Text(company.Name).Bold();
                        // Trimming spaces and commas removes the separator left by empty parts;
                        // with an empty street, ", 81101 City" becomes "81101 City".
                        pP.Item().Text($"{company.Street}, {company.Zip} {company.City}".Trim(' ', ','));
                        pP.Item().Text($"IČO: {company.Ico}  DIČ: {company.Dic}{(string.IsNullOrEmpty(company.IcDph) ? "" : "  IČ DPH: " + company.IcDph)}");
                    });
                    row.ConstantItem(20);
                    row.RelativeItem().Column(pP =>
                    {
                        pP.Item().Text("Zmluvná strana 2").FontSize(8).FontColor(Colors.Grey.Darken1);
                        pP.Item().Text(a.PartnerName).Bold();
                        // Without partner master data, the second party shows only the name stored
                        // on the agreement, with no address or registration numbers.
                        if (partner is not null)
                        {
                            pP.Item().Text($"{partner.Street}, {partner.Zip} {partner.City}".Trim(' ', ','));
                            pP.Item().Text("IČO: " + partner.Ico + (string.IsNullOrEmpty(partner.Dic) ? "" : "  DIČ: " + partner.Dic)
                                                       + (string.IsNullOrEmpty(partner.IcDph) ? "" : "  IČ DPH: " + partner.IcDph));
                        }
                    });
                });

                col.Item().PaddingTop(12).Text(
                    "Zmluvné strany sa v zmysle § 358 a nasl. Obchodného zákonníka (zákon č. 513/1991 Zb.) dohodli na vzájomnom započítaní " +
                    "nižšie uvedených pohľadávok a záväzkov. Započítaním zanikajú pohľadávky vo výške, v akej sa vzájomne kryjú, ku dňu uzatvorenia tejto dohody.");

                Section(col, "", rec);
                Section(col, "", pay);

                col.Item().PaddingTop(10).AlignRight().Column(s =>
                {
                    s.Item().Text("Započítaná suma spolu: " + Money(a.Total)).Bold().FontSize(11);
                    // Each remainder is rounded to two decimals and printed only when it is
                    // positive. For example, receivables outstanding of 1200 with a total of 1000
                    // leave 200 for party 1, while payables outstanding of exactly 1000 give 0, so
                    // no line is printed for party 2.
                    var r = Briremex.Api.Infrastructure.Money.R2(recOut - a.Total);
                    var p = Briremex.Api.Infrastructure.Money.R2(payOut - a.Total);
                    if (r > 0) s.Item().Text("Po započítaní zostáva zmluvnej strane 1 pohľadávka " + Money(r));
                    if (p > 0) s.Item().Text("Po započítaní zostáva zmluvnej strane 2 pohľadávka " + Money(p));
                });

                // The note is printed only when it is non-null.
                if (a.Note is not null) col.Item().PaddingTop(6).Text(a.Note);
                col.Item().PaddingTop(10).Text(
                    "Dohoda je vyhotovená v dvoch rovnopisoch, po jednom pre každú zmluvnú stranu. Zmluvné strany vyhlasujú, že si dohodu prečítali, " +
                    "jej obsahu porozumeli a na znak súhlasu ju podpisujú.");

                col.Item().PaddingTop(40).Row(row =>
                {
                    row.RelativeItem().Column(s =>
                    {
                        s.Item().Text("______________________________");
                        s.Item().Text(company.Name).FontSize(8);
                        s.Item().Text("zmluvná strana 1").FontSize(8).FontColor(Colors.Grey.Darken1);
                    });
                    row.ConstantItem(20);
                    row.RelativeItem().AlignRight().Column(s =>
                    {
                        s.Item().Text("______________________________");
                        s.Item().Text(a.PartnerName).FontSize(8);
                        s.Item().Text("zmluvná strana 2").FontSize(8).FontColor(Colors.Grey.Darken1);
                    });
                });
            });

            page.Footer().AlignCenter().Text(t =>
            {
                t.Span("Strana ");
                t.CurrentPageNumber();
                t.Span(" / ");
                t.TotalPages();
            });
        })).GeneratePdf();

        // Sk-SK N2 formatting groups thousands with a space and uses a decimal comma, so 1234.5
        // prints as "1 234,50 €". These local functions are declared after the return, but C#
        // still lets the code above call them, and they capture the culture.
        string Money(decimal v) => v.ToString("N2", sk) + " €";
        // A null date prints as a dash, which covers lines that have no due date.
        string Date(DateOnly? d) => d?.ToString("d. M. yyyy", sk) ?? "–";

        // Adds a heading and a five-column table for one side of the offset. Each line contributes
        // exactly five cells, so QuestPDF wraps them into rows in the same order as the headers.
        void Section(ColumnDescriptor col, string title, List<OffsetAgreementLine> rows)
        {
            col.Item().PaddingTop(12).Text(title).SemiBold();
            col.Item().Table(t =>
            {
                // The relative widths 3:3:2:2:2 give the document number and type columns the most
                // space; the number of columns must stay equal to the five header labels and the
                // five cells added for each line.
                t.ColumnsDefinition(cd => { cd.RelativeColumn(3); cd.RelativeColumn(3); cd.RelativeColumn(2); cd.RelativeColumn(2); cd.RelativeColumn(2); });
                t.Header(h =>
                {
                    foreach (var hd in new[] { "Doklad", "Druh", "Splatnosť", "Nezaplatené", "Započítané" })
                        h.Cell().BorderBottom(1).PaddingVertical(3).Text(hd).SemiBold().FontSize(8.5f);
                });
                foreach (var l in rows)
                {
                    t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(l.DocumentNumber);
                    t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(DocumentService.TypeName(l.DocumentType));
                    t.Cell().BorderBottom(0.25f).PaddingVertical(2).Text(Date(l.DueDate));
                    t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(Money(l.Outstanding));
                    t.Cell().BorderBottom(0.25f).PaddingVertical(2).AlignRight().Text(Money(l.Amount));
                }
                // Spanning three columns puts both sums under the outstanding and offset columns.
                // An empty list still produces this row, with zero totals.
                t.Cell().ColumnSpan(3).PaddingVertical(3).Text("Spolu").SemiBold();
                t.Cell().PaddingVertical(3).AlignRight().Text(Money(rows.Sum(l => l.Outstanding))).SemiBold();
                t.Cell().PaddingVertical(3).AlignRight().Text(Money(rows.Sum(l => l.Amount))).SemiBold();
            });
        }
    }
}
