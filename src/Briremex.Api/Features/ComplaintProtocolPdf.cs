/*
 * Renders a Slovak complaint-acceptance protocol as an A4 PDF and returns the file bytes. Render
 * formats dates and the quantity with the sk-SK culture. It takes the open/closed state and the
 * overdue flag from Complaints. It then builds one QuestPDF page definition with a header, seller
 * and customer blocks, two key/value tables, the defect description, a fixed legal statement and
 * signature lines. The footer shows the print date and page numbers. Optional rows appear only
 * when their source data is present.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Briremex.Api.Domain;
using Document = Briremex.Api.Domain.Document;

namespace Briremex.Api.Features;

/// <summary>
/// PDF protokol o prijatí reklamácie.
/// </summary>
public static class ComplaintProtocolPdf
{
    public static byte[] Render(Complaint x, Company company, Partner partner, StockItem? card, Document? source)
    {
        var sk = System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
        // Day and month carry no leading zeros, and a null date prints as an en dash.
        string D(DateOnly? d) => d?.ToString("d. M. yyyy", sk) ?? "–";
        // Whole quantities use N0 and fractional ones use N2: 3 prints as "3", while 2.5 differs
        // from its truncation 2 and prints as "2,50" with the Slovak decimal comma; the card's
        // unit is appended only when a card was given.
        var quantity = x.Quantity.ToString(x.Quantity == decimal.Truncate(x.Quantity) ? "N0" : "N2", sk)
            + (card == null ? "" : " " + card.Unit);
        var closed = !Complaints.IsOpen(x.Status);
        // Today is taken once, so the overdue check and the footer's print date use the same day.
        var today = Complaints.Today();
        var overdue = Complaints.IsOverdue(x, today);

        // Each call adds a grey key cell and then a value cell; with the two-column definitions
        // below, every call fills exactly one table row, so the order of the two cells matters.
        static void Cell(TableDescriptor t, string k, string v)
        {
            t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3)
                .Text(k).FontColor(Colors.Grey.Darken1);
            t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).Text(v);
        }

        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(40);
            page.DefaultTextStyle(t => t.FontSize(10).FontFamily("Lato"));

            page.Header().Column(col =>
            {
                col.Item().Text("Reklamačný protokol").FontSize(16).Bold();
                col.Item().Text("číslo " + x.Number + " · reklamácia prijatá dňa " + D(x.ReceivedAt)).FontColor(Colors.Grey.Darken1);
            });

            page.Content().PaddingTop(16).Column(col =>
            {
                // Strany
                col.Item().Row(row =>
                {
                    row.RelativeItem().Column(p =>
                    {
                        p.Item().Text("Predávajúci").FontSize(8).FontColor(Colors.Grey.Darken1);
                        p.Item().Text(company.Name).Bold();
                        // Trimming spaces and commas drops the separator when parts are empty, so
                        // an empty street leaves "Zip City", and an all-empty address becomes an
                        // empty line.
                        p.Item().Text($"{company.Street}, {company.Zip} {company.City}".Trim(' ', ','));
                        // IČO and DIČ are always printed, but IČ DPH is appended only when it is
                        // non-empty.
                        p.Item().Text($"IČO: {company.Ico}  DIČ: {company.Dic}{(string.IsNullOrEmpty(company.IcDph) ? "" : "  IČ DPH: " + company.IcDph)}");
                    });
                    row.ConstantItem(20);
                    row.RelativeItem().Column(p =>
                    {
                        p.Item().Text("Zákazník (reklamujúci)").FontSize(8).FontColor(Colors.Grey.Darken1);
                        p.Item().Text(x.PartnerName).Bold();
                        if (partner != null)
                        {
                            var adr = $"{partner.Street}, {partner.Zip} {partner.City}".Trim(' ', ',');
                            if (adr.Length > 0) p.Item().Text(adr);
                            // Each identifier is optional; Trim removes the leading spaces left
                            // when IČO is empty, and an empty result adds no line.
                            var idn = ((string.IsNullOrEmpty(partner.Ico) ? "" : "IČO: " + partner.Ico)
                                       + (string.IsNullOrEmpty(partner.Dic) ? "" : "  DIČ: " + partner.Dic)).Trim();
                            if (idn.Length > 0) p.Item().Text(idn);
                            // Null email and phone concatenate as empty strings, so "  " trims to
                            // nothing and the line is skipped.
                            var contact = (partner.Email + "  " + partner.Phone).Trim();
                            if (contact.Length > 0) p.Item().Text(contact);
                        }
                    });
                });

                // Predmet reklamácie
                col.Item().PaddingTop(14).Text("Predmet reklamácie").SemiBold();
                col.Item().Table(t =>
                {
                    t.ColumnsDefinition(cd => { cd.ConstantColumn(150); cd.RelativeColumn(); });
                    Cell(t, "Tovar / služba", x.ItemDescription + (card == null ? "" : " (karta " + card.Code + ")"));
                    Cell(t, "", quantity);
                    // A linked sales document wins, with its number and issue date; otherwise the
                    // stored document number is shown, else a dash.
                    Cell(t, "Predajný doklad", source != null ? source.Number + " z " + D(source.IssueDate) : (x.SourceDocumentNumber ?? "–"));
                    // The warranty row appears only when a card exists and its WarrantyMonths has
                    // a value.
                    if (card?.WarrantyMonths is int w) Cell(t, "Záručná doba", $"{w} mesiacov");
                });

                // Opis vady
                col.Item().PaddingTop(12).Text("Opis vady (dôvod reklamácie)").SemiBold();
                col.Item().PaddingTop(2).Border(0.5f).BorderColor(Colors.Grey.Lighten1).Padding(6).Text(x.Reason);

                // Vybavenie
                col.Item().PaddingTop(12).Text("Vybavenie reklamácie").SemiBold();
                col.Item().Table(t =>
                {
                    t.ColumnsDefinition(cd => { cd.ConstantColumn(150); cd.RelativeColumn(); });
                    Cell(t, "Dátum prijatia", D(x.ReceivedAt));
                    // The suffix marks a complaint that Complaints.IsOverdue flagged for today.
                    Cell(t, "Lehota na vybavenie", D(x.DeadlineAt) + (overdue ? "  (po lehote)" : ""));
                    Cell(t, "Stav", Complaints.StatusLabels[x.Status]);
                    Cell(t, "Spôsob vybavenia", x.Resolution is { } rv ? Complaints.ResolutionLabels[rv] : "–");
                    // Only closed complaints get a date row, labelled as rejection for Rejected
                    // status and as resolution otherwise.
                    if (closed) Cell(t, x.Status == ComplaintStatus.Rejected ? "Dátum zamietnutia" : "Dátum vybavenia", D(x.ResolvedAt));
                    if (x.CreditNoteNumber != null) Cell(t, "Dobropis", x.CreditNoteNumber);
                });
                // The free-text note is printed under the table only when it is non-null.
                if (x.Note != null)
                    col.Item().PaddingTop(6).Text(x.Note);

                col.Item().PaddingTop(12).Text(
                    "Predávajúci potvrdzuje prijatie reklamácie a zaväzuje sa ju vybaviť najneskôr do 30 dní " +
                    "odo dňa jej uplatnenia (zákon o ochrane spotrebiteľa). Zákazník bol poučený o svojich " +
                    "právach a o spôsobe vybavenia bude informovaný.").FontSize(9);

                // Two signature blocks sit side by side, the seller's on the left and the
                // customer's right-aligned.
                col.Item().PaddingTop(40).Row(row =>
                {
                    row.RelativeItem().Column(s =>
                    {
                        s.Item().Text("______________________________");
                        s.Item().Text(company.Name).FontSize(8);
                        s.Item().Text("predávajúci").FontSize(8).FontColor(Colors.Grey.Darken1);
                    });
                    row.ConstantItem(20);
                    row.RelativeItem().AlignRight().Column(s =>
                    {
                        s.Item().Text("______________________________");
                        s.Item().Text(x.PartnerName).FontSize(8);
                        s.Item().Text("zákazník").FontSize(8).FontColor(Colors.Grey.Darken1);
                    });
                });
            });

            // QuestPDF fills the current and total page numbers at layout time, so long content
            // that overflows onto more pages stays numbered.
            page.Footer().AlignCenter()
                .Text(t =>
                {
                    t.Span("Vytlačené " + D(today) + " · Strana ");
                    t.CurrentPageNumber();
                    t.Span(" / ");
                    t.TotalPages();
                });
        })).GeneratePdf();
    }
}
