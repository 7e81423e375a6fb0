/*
 * Renders a retail sale as a PDF receipt 80 mm wide with QuestPDF, the page height growing to fit
 * its content. Line items and the VAT recap are read from the optional linked document, while
 * every total, payment and reference line comes from the sale itself, so a receipt can still be
 * printed when the document is null. Numbers, money and dates are formatted with the sk-SK
 * culture. The sale time is shown in the Bratislava zone, which is resolved once per process and
 * shared by all calls.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Scalar.AspNetCore;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using DateTime = System.DateTime;
using Document = QuestPDF.Fluent.Document;

namespace Briremex.Api.Features;

/// <summary>
/// PDF pokladničného dokladu "predajky" — maloobchodný predaj cez pult.
/// Rozmer papiera 80 mm (pásková tlačiareň), výška strany sa prispôsobí obsahu.
/// </summary>
public static class RetailReceiptPdf
{
    /// <summary>
    /// Resolved once when the class is first used; every later Render call reuses the same zone.
    /// </summary>
    private static readonly TimeZoneInfo Tz = ResolveTz();

    /// <summary>
    /// Returns the Bratislava zone, or UTC when the host has no such zone or its data is invalid,
    /// so rendering never fails over the zone lookup.
    /// </summary>
    private static TimeZoneInfo ResolveTz()
    {
        try { return TimeZoneInfo.FindSystemTimeZoneById("Europe/Bratislava"); }
        catch (TimeZoneNotFoundException) { }
        catch (InvalidTimeZoneException) { }
        return TimeZoneInfo.Utc; // fallback
    }

    /// <summary>
    /// The document and register may be null; the sale and company are dereferenced without checks.
    /// Returns the finished PDF bytes.
    /// </summary>
    public static byte[] Render(RetailSale sale, Briremex.Api.Domain.Document? doc, Company company, CashRegister? register)
    {
        var sk = System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
        // SoldAt is relabelled as UTC whatever its Kind is, then shifted to local time; with UTC
        // as the fallback zone the printed time equals the stored one.
        DateTime local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(sale.SoldAt, DateTimeKind.Utc), Tz);

        // Items are printed in LineNo order; a null document gives an empty list, which later
        // triggers the deleted-items notice.
        var items = doc?.Items.OrderBy(i => i.LineNo).ToList() ?? new List<DocumentItem>();
        var vat = doc is null ? new List<VatLineDto>() : DocumentMapping.VatSummary(doc);
        // Falls back to the enum member name when the payment kind has no label in the map.
        string payment = Retail.PaymentLabels.GetValueOrDefault(sale.PaymentKind, sale.PaymentKind.ToString());

        // Two decimals with sk-SK grouping and a decimal comma, so 1234.5 prints as 1 234,50
        // followed by the euro sign.
        string Money(decimal v) => v.ToString("N2", sk) + " €";
        // Whole quantities print without decimals and others with three, so 2 prints as 2 and 1.5
        // as 1,500.
        string Qty(decimal v) => v.ToString(v == System.Math.Truncate(v) ? "N0" : "N3", sk);

        return Document.Create(c => c.Page(page =>
        {
            // Fixes the width at 80 mm and lets the height follow the content, for a roll printer.
            page.ContinuousSize(80f, Unit.Millimetre);
            page.MarginHorizontal(4f, Unit.Millimetre);
            page.MarginVertical(5f, Unit.Millimetre);
            page.DefaultTextStyle(t => t.FontSize(8).FontFamily("Lato"));

            page.Content().Column(col =>
            {
                col.Spacing(1.5f);

                col.Item().AlignCenter().Text(company.Name).Bold().FontSize(10);
                // When Street, Zip or City is empty the joined text can start or end with a comma
                // or spaces, which Trim removes.
                col.Item().AlignCenter().Text($"{company.Street}, {company.Zip} {company.City}".Trim(' ', ','));
                // The VAT ID part is added only when IcDph is non-empty.
                col.Item().AlignCenter().Text($"IČO: {company.Ico}  DIČ: {company.Dic}{(string.IsNullOrEmpty(company.IcDph) ? "" : "  IČ DPH: " + company.IcDph)}");

                col.Item().PaddingVertical(3).LineHorizontal(0.5f);

                col.Item().AlignCenter().Text("PREDAJKA").Bold().FontSize(11);
                col.Item().AlignCenter().Text($"č. {sale.Number}").SemiBold();
                col.Item().Text($"Dátum: {local.ToString("d. M. yyyy", sk)}   Čas: {local:HH:mm}");

                if (register is not null)
                    col.Item().Text($"Pokladnica: {register.Code} {register.Name}".TrimEnd());
                if (sale.PartnerName is not null)
                    col.Item().Text($"Odberateľ: {sale.PartnerName}");
                if (sale.SoldBy is not null)
                    col.Item().Text($"Pokladník: {sale.SoldBy}").FontColor(Colors.Grey.Darken1);

                col.Item().PaddingVertical(3).LineHorizontal(0.5f);

                foreach (var i in items)
                {
                    // A zero discount adds nothing; otherwise "0.##" drops trailing zeros, so
                    // 10.50 prints as 10,5.
                    string disc = i.DiscountPercent == 0 ? "" : $"  zľava {i.DiscountPercent.ToString("0.##", sk)} %";
                    col.Item().Text(i.Description).SemiBold();
                    col.Item().Row(row =>
                    {
                        row.RelativeItem()
                            .Text($"{Qty(i.Quantity)} {i.Unit} × {Money(i.UnitPrice)}{disc}  DPH {i.VatRate.ToString("0.##", sk)} %");
                        row.ConstantItem(62).AlignRight().Text(Money(i.Gross)).SemiBold();
                    });
                }
                // An empty item list, whether from a null document or one with no items, prints a
                // notice that the receipt's document was deleted.
                if (items.Count == 0)
                {
                    col.Item().Text("Položky nie sú k dispozícii – pokladničný doklad predajky bol zmazaný.")
                        .Italic()
                        .FontColor(Colors.Grey.Darken1);
                }

                col.Item().PaddingVertical(3).LineHorizontal(0.5f);

                // The recap appears only for a VAT-paying company and when there is at least one
                // VAT line.
                if (vat.Count > 0 && company.IsVatPayer)
                {
                    col.Item().Text("Rekapitulácia DPH").SemiBold();
                    col.Item().Table(t =>
                    {
                        // A fixed 38-point rate column followed by three equal columns for base,
                        // VAT and gross.
                        t.ColumnsDefinition(cd =>
                        {
                            cd.ConstantColumn(38);
                            cd.RelativeColumn();
                            cd.RelativeColumn();
                            cd.RelativeColumn();
                        });
                        t.Header(h =>
                        {
                            h.Cell().BorderBottom(0.25f).Text("Sadzba").FontSize(7);
                            h.Cell().BorderBottom(0.25f).AlignRight().Text("Základ").FontSize(7);
                            h.Cell().BorderBottom(0.25f).AlignRight().Text("DPH").FontSize(7);
                            h.Cell().BorderBottom(0.25f).AlignRight().Text("Spolu").FontSize(7);
                        });
                        foreach (var v in vat)
                        {
                            t.Cell().PaddingVertical(0.5f).Text(v.Rate.ToString("0.##", sk) + " %");
                            t.Cell().PaddingVertical(0.5f).AlignRight().Text(Money(v.Net));
                            t.Cell().PaddingVertical(0.5f).AlignRight().Text(Money(v.Vat));
                            t.Cell().PaddingVertical(0.5f).AlignRight().Text(Money(v.Gross));
                        }
                    });
                    col.Item().PaddingVertical(2).LineHorizontal(0.25f);
                }

                // These totals come from the sale, not from summing the printed items, so they
                // stay available when the items are gone.
                col.Item().Row(row => { row.RelativeItem().Text("Základ dane"); row.ConstantItem(70).AlignRight().Text(Money(sale.TotalNet)); });
                col.Item().Row(row => { row.RelativeItem().Text("DPH"); row.ConstantItem(70).AlignRight().Text(Money(sale.TotalVat)); });
                // The rounding row is shown only for a non-zero amount.
                if (sale.Rounding != 0)
                    col.Item().Row(row => { row.RelativeItem().Text("Zaokrúhlenie"); row.ConstantItem(70).AlignRight().Text(Money(sale.Rounding)); });
                col.Item().PaddingTop(2).Row(row =>
                {
                    row.RelativeItem().Text("SPOLU").Bold().FontSize(12);
                    row.ConstantItem(90).AlignRight().Text(Money(sale.TotalGross)).Bold().FontSize(12);
                });

                col.Item().PaddingVertical(3).LineHorizontal(0.5f);

                col.Item().Row(row => { row.RelativeItem().Text("Platba"); row.ConstantItem(90).AlignRight().Text(payment).SemiBold(); });
                // Received and change are printed only for cash payments.
                if (sale.PaymentKind == RetailPaymentKind.Cash)
                {
                    col.Item().Row(row => { row.RelativeItem().Text("Prijaté"); row.ConstantItem(70).AlignRight().Text(Money(sale.Received)); });
                    col.Item().Row(row => { row.RelativeItem().Text("Výdavok"); row.ConstantItem(70).AlignRight().Text(Money(sale.Change)).SemiBold(); });
                }

                // Each reference line and the note appear only when the value is non-null.
                if (sale.EkasaReceiptId is not null)
                    col.Item().PaddingTop(2).Text($"Doklad eKasa (UID / OKP): {sale.EkasaReceiptId}");
                if (sale.StockMovementNumber is not null)
                    col.Item().Text($"Výdajka: {sale.StockMovementNumber}").FontColor(Colors.Grey.Darken1);
                if (sale.Note is not null)
                    col.Item().PaddingTop(2).Text(sale.Note);

                col.Item().PaddingTop(6).AlignCenter().Text("Ďakujeme za nákup.").Italic();
                // Printed on every receipt, stating that it is not a receipt issued by the e-kasa
                // client register.
                col.Item().AlignCenter().Text("Predajka nie je pokladničným dokladom z pokladnice e-kasa klient.")
                    .FontSize(6.5f).FontColor(Colors.Grey.Darken1);
            });
        })).GeneratePdf();
    }
}
