/*
 * Builds a PDF for an invoice-like document with the QuestPDF fluent API and returns it as a byte
 * array. Render first works out the payment QR and then lays out one page template: a header with
 * the title and issuer, a partner box, a dates and payment box, the item table, a VAT recap,
 * totals, an optional advance-deduction table, the optional QR block, a signature block and a
 * page-numbered footer. RenderAdvanceTaxDocument builds an in-memory Document for one payment
 * received against a proforma, works out its lines and totals, and passes it through Render with a
 * fixed title. All amounts and dates are formatted with the same Slovak culture.
 */
using Briremex.Api.Domain;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Document = Briremex.Api.Domain.Document;

namespace Briremex.Api.Features.Documents;

/// <summary>PDF faktúry (QuestPDF).</summary>
public static class InvoicePdf
{
    /// <summary>
    /// Every number and date format here uses this culture, so N2 groups thousands and uses a
    /// decimal comma, e.g. 1234.5 prints as "1 234,50".
    /// </summary>
    static readonly System.Globalization.CultureInfo Sk =
        System.Globalization.CultureInfo.GetCultureInfo("sk-SK");
    // „EUR" by išlo v peniazoch na PDF;  € je v slovenčine prirodzené.
    static string M(decimal v, string currency = "EUR")
        => v.ToString("N2", Sk) + " " + (currency == "EUR" ? "€" : currency);
    /// <summary>
    /// Prints day and month without leading zeros, and a null date becomes an empty string, so a
    /// missing date leaves the cell blank.
    /// </summary>
    static string D(DateOnly? d) => d?.ToString("d. M. yyyy", Sk) ?? "";

    /// <summary>
    /// The optional bankAccount is tried before the company IBAN for the QR code, title replaces
    /// the type name in the heading, and a non-empty advances list adds the deduction section. The
    /// whole PDF is built in memory.
    /// </summary>
    public static byte[] Render(Document doc, Company company,
        BankAccount? bankAccount = null, string? title = null,
        List<AdvanceLinkDto>? advances = null)
    {
        // The QR data is computed before the layout lambdas, which only read it; null means the QR
        // block is left out.
        var qr = PaymentQr(doc, company, bankAccount);
        // One page template is defined, and QuestPDF flows the content over as many A4 pages as
        // needed, repeating the header and footer on each page.
        return QuestPDF.Fluent.Document.Create(c => c.Page(page =>
        {
            page.Size(PageSizes.A4);
            // The margin is 36 points on every side.
            page.Margin(36);
            page.DefaultTextStyle(t => t.FontSize(9.5f).FontFamily("Lato"));

            // ---- HLAVIČKA : titulok | firma ---------------------------
            page.Header().Row(r =>
            {
                // The title column takes whatever width is left after the fixed 220-point issuer
                // column.
                r.RelativeItem().Column(col =>
                {
                    // The title parameter wins; otherwise the type name from DocumentService is
                    // used, and ToUpper uses the current thread culture.
                    col.Item().Text((title ?? DocumentService.TypeName(doc.Type)).ToUpper())
                        .FontSize(18).Bold();
                    col.Item().Text($"Číslo: {doc.Number}").FontSize(12).SemiBold();
                    if (doc.VariableSymbol is not null)
                        col.Item().Text($"Variabilný symbol: {doc.VariableSymbol}");
                });
                // The 220-point width matches the dates box and the totals column below, so their
                // right-hand blocks line up.
                r.ConstantItem(220).Column(col =>
                {
                    // The logo is drawn only when there are logo bytes. It is limited to 48 points
                    // tall and scaled to that height.
                    if (company.Logo is { Length: > 0 })
                        col.Item().PaddingBottom(6).AlignRight().MaxHeight(48)
                            .Image(company.Logo).FitHeight();
                    col.Item().Text(company.Name).Bold();
                    col.Item().Text($"{company.Street}, {company.Zip} {company.City}");
                    col.Item().Text($"IČO: {company.Ico}   DIČ: {company.Dic}");
                    if (company.IcDph is not null) col.Item().Text($"IČ DPH: {company.IcDph}");
                    if (company.Iban is not null) col.Item().Text($"IBAN: {company.Iban}");
                    // Phone, email and web are joined with three spaces and blank values are
                    // dropped; when all three are blank the string is empty and no line is drawn.
                    var contact = string.Join("   ", new[] { company.Phone, company.Email, company.Web }
                        .Where(x => !string.IsNullOrWhiteSpace(x)));
                    if (contact.Length > 0) col.Item().Text(contact).FontSize(8);
                    // Zápis v obchodnom (či živnostenskom) registri sa zobrazuje na dokladoch.
                    if (!string.IsNullOrWhiteSpace(company.RegisterEntry))
                        col.Item().PaddingTop(2).Text(company.RegisterEntry.ReplaceLineEndings(" "))
                            .FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                });
            });

            // ---- ODBERATEĽ + ÚDAJE DOKLADU -----------------------------
            page.Content().PaddingTop(14).Column(col =>
            {
                // Two boxes sit side by side: the partner box takes the flexible width, then come
                // a 12-point gap and the fixed 220-point box with document details.
                col.Item().Row(r =>
                {
                    r.RelativeItem().Border(0.5f).BorderColor(Colors.Grey.Lighten1)
                        .Padding(8).Column(o =>
                        {
                            o.Item().Text("Odberateľ").FontSize(8).FontColor(Colors.Grey.Darken1);
                            // An em dash stands in when the document has no partner name.
                            o.Item().Text(doc.PartnerName ?? "—").Bold();
                            // The trim removes spaces and commas at both ends, so a missing street
                            // turns ", 12345 Town" into "12345 Town", and an address with no parts
                            // prints an empty line.
                            o.Item().Text($"{doc.PartnerStreet}, {doc.PartnerZip} {doc.PartnerCity}".Trim(' ', ','));
                            if (doc.PartnerIco is not null) o.Item().Text($"IČO: {doc.PartnerIco}");
                            if (doc.PartnerDic is not null) o.Item().Text($"DIČ: {doc.PartnerDic}");
                            if (doc.PartnerIcDph is not null) o.Item().Text($"IČ DPH: {doc.PartnerIcDph}");
                        });
                    r.ConstantItem(12);
                    r.ConstantItem(220).Border(0.5f).BorderColor(Colors.Grey.Lighten1)
                        .Padding(8).Column(o =>
                        {
                            // Local helper for one label/value line: a grey label on the left and
                            // a right-aligned value, each taking half the box width.
                            void row(string k, string v)
                            {
                                o.Item().Row(rr =>
                                {
                                    rr.RelativeItem().Text(k).FontColor(Colors.Grey.Darken1);
                                    rr.RelativeItem().AlignRight().Text(v);
                                });
                            }
                            row("Dátum vystavenia", D(doc.IssueDate));
                            // The delivery date falls back to the tax date, and the cell is blank
                            // when both are null.
                            row("Dátum dodania", D(doc.DeliveryDate ?? doc.TaxDate));
                            // A quote shows its due date as the offer's validity. Other types show
                            // a due-date row only when DocumentService.IsCommercial returns false
                            // for them.
                            if (doc.Type == DocumentType.Quote)
                                row("Platnosť ponuky do", D(doc.DueDate));
                            else if (!DocumentService.IsCommercial(doc.Type))
                                row("Dátum splatnosti", D(doc.DueDate));
                            // Any method other than Cash, Card or Cod, including values added to
                            // the enum later, prints as payment by transfer.
                            row("Forma úhrady", doc.PaymentMethod switch
                            {
                                PaymentMethod.Cash => "Hotovosť",
                                PaymentMethod.Card => "Karta",
                                PaymentMethod.Cod => "Dobierka",
                                _ => "Prevodom",
                            });
                            if (doc.ConstantSymbol is not null) row("Konštantný symbol", doc.ConstantSymbol);
                            if (doc.OrderNumber is not null)
                                row("Objednávka", doc.OrderNumber);
                            // Dobropis uvádza číslo opravovanej faktúry.
                            if (doc.CreditedDocumentNumber is not null)
                                row("Dobropis k faktúre", doc.CreditedDocumentNumber);
                        });
                });

                // Free text above the items is printed only when it is set.
                if (doc.TextAbove is not null)
                    col.Item().PaddingTop(10).Text(doc.TextAbove);

                // ---- POLOŽKY -------------------------------------
                col.Item().PaddingTop(14).Table(t =>
                {
                    // The six fixed columns total 315 points, and the description column takes the
                    // rest of the width.
                    t.ColumnsDefinition(cd =>
                    {
                        cd.RelativeColumn(5);      // popis
                        cd.ConstantColumn(45);     // množ
                        cd.ConstantColumn(30);     // MJ
                        cd.ConstantColumn(65);     // cena
                        cd.ConstantColumn(40);     // DPH %
                        cd.ConstantColumn(65);     // net
                        cd.ConstantColumn(70);     // gross
                    });
                    t.Header(h =>
                    {
                        // The table places cells left to right, so these seven header labels must
                        // stay in the same order as the column definitions and the seven cells
                        // written for each item. QuestPDF repeats the table header on every page
                        // the table spans.
                        foreach (var (label, right) in new[]
                        {
                            ("Popis", false), ("Množ.", true), ("MJ", false),
                            ("Cena/MJ", true), ("DPH", true), ("Bez DPH", true), ("S DPH", true),
                        })
                            h.Cell().BorderBottom(1).PaddingVertical(4).Text(label).SemiBold().FontSize(8.5f);
                    });
                    // Items are printed in LineNo order, seven cells per item. Adding a column
                    // means changing the definitions, the header and this loop together.
                    foreach (var it in doc.Items.OrderBy(i => i.LineNo))
                    {
                        t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).Text(it.Description);
                        // "0.##" drops trailing zeros: 2.50 prints as "2,5" and 3 prints as "3";
                        // any further decimals are rounded to two places.
                        t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).AlignRight().Text(it.Quantity.ToString("0.##", Sk));
                        t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).Text(it.Unit);
                        t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).AlignRight().Text(it.UnitPrice.ToString("N2", Sk));
                        // The rate is printed as a whole number with the current culture, e.g. 20
                        // becomes "20 %"; any fractional rate is rounded.
                        t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).AlignRight().Text($"{it.VatRate:0} %");
                        // Net and gross are printed as stored on the item and are not recalculated
                        // here.
                        t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).AlignRight().Text(it.Net.ToString("N2", Sk));
                        t.Cell().BorderBottom(0.25f).BorderColor(Colors.Grey.Lighten2).PaddingVertical(3).AlignRight().Text(it.Gross.ToString("N2", Sk));
                    }
                });

                // ---- REKAPITULÁCIA + SUMÁCIA ---------------------
                col.Item().PaddingTop(12).Row(r =>
                {
                    r.RelativeItem().Column(v =>
                    {
                        v.Item().Text("Rekapitulácia DPH").FontSize(8.5f).SemiBold();
                        v.Item().Table(t =>
                        {
                            t.ColumnsDefinition(cd =>
                            {
                                // Four fixed columns totalling 300 points: rate, base, VAT and
                                // total.
                                cd.ConstantColumn(60); cd.ConstantColumn(80); cd.ConstantColumn(80); cd.ConstantColumn(80);
                            });
                            t.Header(h =>
                            {
                                h.Cell().Text("Sadzba").FontSize(8);
                                h.Cell().AlignRight().Text("Základ").FontSize(8);
                                h.Cell().AlignRight().Text("DPH").FontSize(8);
                                h.Cell().AlignRight().Text("Spolu").FontSize(8);
                            });
                            // One row for each entry that DocumentMapping.VatSummary returns.
                            // These values are printed without the credit-note sign flip that the
                            // totals column applies.
                            foreach (var vatLine in DocumentMapping.VatSummary(doc))
                            {
                                t.Cell().Text($"{vatLine.Rate:0} %");
                                t.Cell().AlignRight().Text(vatLine.Net.ToString("N2", Sk));
                                t.Cell().AlignRight().Text(vatLine.Vat.ToString("N2", Sk));
                                t.Cell().AlignRight().Text(vatLine.Gross.ToString("N2", Sk));
                            }
                        });
                    });
                    // SummaryColumn is a local function declared after this use, which C# allows
                    // inside the same lambda.
                    r.ConstantItem(220).Column(SummaryColumn);
                    void SummaryColumn(ColumnDescriptor s)
                    {
                        // The bold variant also raises the amount to 12 points, and only the grand
                        // total uses it.
                        void row(string k, string v, bool bold = false)
                        {
                            s.Item().Row(rr =>
                            {
                                rr.RelativeItem().Text(k);
                                var t = rr.RelativeItem().AlignRight().Text(v);
                                if (bold) t.Bold().FontSize(12);
                            });
                        }

                        // Credit notes show their totals negated: a stored TotalGross of 120
                        // prints as "-120,00 €" under the credited-amount label instead of the
                        // amount-due label.
                        var sign = doc.Type is DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote
                            ? -1 : 1;
                        row("Základ spolu", M(doc.TotalNet * sign, doc.Currency));
                        row("DPH spolu", M(doc.TotalVat * sign, doc.Currency));
                        // The rounding row appears only when Rounding is non-zero.
                        if (doc.Rounding != 0) row("Zaokrúhlenie", M(doc.Rounding * sign, doc.Currency));
                        // An empty item with a 1-point top border draws the rule between the
                        // subtotals and the grand total.
                        s.Item().PaddingTop(4).BorderTop(1).PaddingTop(4);
                        row(sign < 0 ? "Dobropisovaná suma" : "Celkom na úhradu",
                            M(doc.TotalGross * sign, doc.Currency), true);
                        // The paid row appears only when the paid amount is positive.
                        if (doc.PaidAmount > 0) row("Uhradené", M(doc.PaidAmount, doc.Currency));
                    }
                });

                // The deduction section appears only when the advances list is non-null and has at
                // least one entry.
                if (advances is { Count: > 0 })
                    col.Item().PaddingTop(10).Column(a =>
                    {
                        a.Item().Text("Odpočet preddavkov").FontSize(8.5f).SemiBold();
                        a.Item().Table(t =>
                        {
                            t.ColumnsDefinition(cd =>
                            {
                                // The advance number column is flexible, and the issue date, paid
                                // amount and deducted amount get 90 points each.
                                cd.RelativeColumn();
                                cd.ConstantColumn(90); cd.ConstantColumn(90); cd.ConstantColumn(90);
                            });
                            t.Header(h =>
                            {
                                h.Cell().Text("Preddavková faktúra").FontSize(8);
                                h.Cell().AlignRight().Text("Vystavená").FontSize(8);
                                h.Cell().AlignRight().Text("Uhradené").FontSize(8);
                                h.Cell().AlignRight().Text("Odpočítané").FontSize(8);
                            });
                            foreach (var advance in advances)
                            {
                                t.Cell().Text($"č. {advance.Number}");
                                t.Cell().AlignRight().Text(D(advance.IssueDate));
                                t.Cell().AlignRight().Text(M(advance.PaidAmount, doc.Currency));
                                // Amount is passed as given, and a minus sign (U+2212) is put in
                                // front to show it as a deduction.
                                t.Cell().AlignRight().Text("−" + M(advance.Amount, doc.Currency));
                            }
                        });
                        // The remaining amount is TotalGross minus PaidAmount, clamped at zero:
                        // gross 500 with 600 paid prints "0,00 €".
                        a.Item().PaddingTop(4).Text("Zostáva uhradiť: " +
                            M(Math.Max(0, doc.TotalGross - doc.PaidAmount), doc.Currency)).Bold();
                        a.Item().Text("Základ dane a DPH sú uvedené po odpočte preddavkov; DPH z " +
                            "prijatých preddavkov bola odvedená dňom prijatia platby " +
                            "(§ 19 ods. 4 zákona o DPH).").FontSize(7.5f)
                            .FontColor(Colors.Grey.Darken1);
                    });

                // Free text below the tables is printed only when it is set, followed by the note
                // in grey.
                if (doc.TextBelow is not null)
                    col.Item().PaddingTop(10).Text(doc.TextBelow);
                if (doc.Note is not null)
                    col.Item().PaddingTop(6).Text(doc.Note).FontColor(Colors.Grey.Darken1);

                // ---- QR platba ----------------------------------------
                if (qr is not null)
                    col.Item().PaddingTop(12).Row(r =>
                    {
                        // The QR image is scaled to a 96-point width, followed by an 8-point gap
                        // before the payment details.
                        r.ConstantItem(96).Image(qr.Value.Png).FitWidth();
                        r.ConstantItem(8);
                        r.RelativeItem().AlignMiddle().Column(q =>
                        {
                            q.Item().Text("QR platba – PAY by square").FontSize(8.5f).SemiBold();
                            // The BIC is appended only when PaymentQr found one.
                            q.Item().Text($"IBAN {qr.Value.Iban}" +
                                (qr.Value.Bic is null ? "" : $"   BIC {qr.Value.Bic}")).FontSize(8);
                            // These are the values PaymentQr used for the code, so the printed
                            // text matches what the code encodes. A missing variable symbol shows
                            // as "–", and KS and ŠS are appended only when set.
                            q.Item().Text($"Suma {M(qr.Value.Amount, doc.Currency)}   VS {qr.Value.VariableSymbol ?? "–"}" +
                                (doc.ConstantSymbol is null ? "" : $"   KS {doc.ConstantSymbol}") +
                                (doc.SpecificSymbol is null ? "" : $"   ŠS {doc.SpecificSymbol}")).FontSize(8);
                            q.Item().Text("Naskenujte kód v mobilnej aplikácii banky – údaje platby sa doplnia automaticky.")
                                .FontSize(7.5f).FontColor(Colors.Grey.Darken1);
                        });
                    });

                // A 200-point signature block aligned to the right, with at least 28 points of
                // space above it.
                col.Item().PaddingTop(28).AlignRight().Width(200).Column(sg =>
                {
                    sg.Item().BorderTop(0.5f).BorderColor(Colors.Grey.Darken1).PaddingTop(3)
                        .AlignCenter().Text("Pečiatka a podpis").FontSize(8)
                        .FontColor(Colors.Grey.Darken1);
                    // The company signature text goes under the label only when it is not blank.
                    if (!string.IsNullOrWhiteSpace(company.Signature))
                        sg.Item().AlignCenter().Text(company.Signature).FontSize(8.5f);
                });
            });

            // The footer builds "page N / total" from QuestPDF's running page number and page
            // count.
            page.Footer().AlignCenter().Text(t =>
            {
                t.Span("Vystavené na briremex.si · strana ");
                t.CurrentPageNumber(); t.Span(" / "); t.TotalPages();
            });
        }))
        .GeneratePdf();
    }

    /// <summary>
    /// Tlač slovenského daňového dokladu k prijatej platbe (zákon č. 222/2004
    /// Z. z. o DPH, § 19 ods. 4). Vystaví sa k preddavkovej faktúre za jednu
    /// prijatú platbu — výsledkom je PDF, posielateľné zákazníkovi.
    /// </summary>
    public static byte[] RenderAdvanceTaxDocument(Document proforma,
        DocumentPayment payment, int sequence, Company company,
        IReadOnlyDictionary<string, decimal> rates)
    {
        // doklad je unikátny pre platbu: <preddavkové číslo>/<poradie>
        var lines = DocumentService.AdvanceDeductionLines(proforma, payment.Amount, 1);
        // The lines come from DocumentService.AdvanceDeductionLines for the received payment
        // amount. Each one becomes a single item on the tax document.
        var items = new List<DocumentItem>();
        foreach (var ln in lines)
        {
            // The printed net is each deduction line's UnitPrice with its sign flipped.
            var net = -ln.UnitPrice;
            // The rate is looked up by code, and a code missing from the dictionary gives 0, so
            // that line carries no VAT.
            var rate = rates.GetValueOrDefault(ln.VatRateCode);
            // VAT is rounded to cents with halves rounded away from zero: a net of 83.33 at 20
            // gives 16.666, rounded to 16.67, for a gross of 100.00.
            var vat = Math.Round(net * rate / 100, 2, MidpointRounding.AwayFromZero);
            // LineNo counts up from 1 in the order the lines are added, and Render sorts items by
            // it.
            items.Add(new DocumentItem
            {
                LineNo = items.Count + 1,
                Description = "Prijatá platba k preddavkovej faktúre č. " + proforma.Number,
                Quantity = 1, Unit = "ks", UnitPrice = net,
                VatRateCode = ln.VatRateCode, VatRate = rate,
                Net = net, Vat = vat, Gross = net + vat,
            });
        }

        // The document is built as an IssuedInvoice numbered as the proforma number, a slash and
        // the sequence (sequence 2 gives ".../2"). All of its dates are the payment date, and the
        // partner and payment symbols are copied from the proforma.
        var tax = new Document
        {
            Type = DocumentType.IssuedInvoice,
            Number = proforma.Number + "/" + sequence,
            IssueDate = payment.Date, TaxDate = payment.Date,
            DeliveryDate = payment.Date, DueDate = payment.Date,
            PaymentMethod = payment.Method, Currency = proforma.Currency,
            ExchangeRate = proforma.ExchangeRate,
            VariableSymbol = proforma.VariableSymbol,
            ConstantSymbol = proforma.ConstantSymbol,
            PartnerId = proforma.PartnerId, PartnerCode = proforma.PartnerCode,
            PartnerName = proforma.PartnerName, PartnerIco = proforma.PartnerIco,
            PartnerDic = proforma.PartnerDic, PartnerIcDph = proforma.PartnerIcDph,
            PartnerStreet = proforma.PartnerStreet, PartnerCity = proforma.PartnerCity,
            PartnerZip = proforma.PartnerZip, PartnerCountry = proforma.PartnerCountry,
            TextAbove = $"Daňový doklad k prijatej platbe podľa § 19 ods. 4 zákona č. " +
                $"222/2004 Z. z. o DPH k preddavkovej faktúre č. {proforma.Number}. " +
                $"Platba vo výške {M(payment.Amount, proforma.Currency)} prijatá " +
                $"dňa {D(payment.Date)}.",
            TextBelow = "Tento doklad neslúži na úhradu – platba už bola prijatá. Pri " +
                "vyúčtovaní bude prijatý preddavok odpočítaný na konečnej faktúre.",
            Items = items,
        };
        // The totals are plain sums of the already rounded line values, so they match the item
        // rows exactly.
        tax.TotalNet = items.Sum(i => i.Net);
        tax.TotalVat = items.Sum(i => i.Vat);
        tax.TotalGross = items.Sum(i => i.Gross);
        // Setting PaidAmount to the gross makes the paid row appear. It also leaves PaymentQr with
        // nothing to pay, so no QR code is drawn.
        tax.PaidAmount = tax.TotalGross;                   // platba je už prijatá

        // No bank account and no advances are passed, so only the title parameter changes the
        // standard layout.
        return Render(tax, company, title: "Faktúra – daňový doklad k prijatej platbe");
    }

    /// <summary>
    /// Carries the QR image together with the values printed beside it, so the text always shows
    /// what was encoded.
    /// </summary>
    readonly record struct PaymentQrData(byte[] Png, string Iban, string? Bic, decimal Amount, string? VariableSymbol);

    /// <summary>
    /// Returns null when the document is not an issued invoice or proforma, when payment is by cash
    /// or card, when no IBAN is known, or when nothing remains to pay.
    /// </summary>
    static PaymentQrData? PaymentQr(Document doc, Company company, BankAccount? bankAccount)
    {
        // len bežný doklad na úhradu s nezaplateným zostatkom
        if (doc.Type is not (DocumentType.IssuedInvoice or DocumentType.IssuedProforma)) return null;
        if (doc.PaymentMethod is PaymentMethod.Cash or PaymentMethod.Card) return null;
        // The bank account's IBAN is used first, then the company's. Spaces are removed before
        // encoding and before it is printed.
        var iban = (bankAccount?.Iban ?? company.Iban)?.Replace(" ", "");
        if (string.IsNullOrWhiteSpace(iban)) return null;
        // The remaining amount is rounded to two decimals with Math.Round's default to-even rule;
        // gross 120 with 50 paid gives 70.
        var amount = Math.Round(doc.TotalGross - doc.PaidAmount, 2);
        if (amount <= 0) return null;

        // Without a variable symbol, the digits of the document number are used. A number with no
        // digits gives an empty string, which is shown as no symbol.
        var vs = doc.VariableSymbol ?? new string(doc.Number.Where(char.IsDigit).ToArray());
        // BIC is used first, then Swift, otherwise null. Both come only from bankAccount, and the
        // company is not consulted.
        var bic = string.IsNullOrWhiteSpace(bankAccount?.Bic)
            ? (string.IsNullOrWhiteSpace(bankAccount?.Swift) ? null : bankAccount!.Swift)
            : bankAccount!.Bic;
        // The document number is passed in two positions and the company name in another; their
        // meaning is defined by PayBySquarePayment.
        var payment = new PayBySquarePayment(
            amount, doc.Currency, iban, bic, vs, doc.ConstantSymbol, doc.SpecificSymbol,
            doc.DueDate, doc.Number, company.Name, doc.Number);
        // The payment is encoded first and then rendered as a PNG with size argument 6. An empty
        // variable symbol is stored as null for display.
        return new PaymentQrData(
            PayBySquare.QrPng(
                PayBySquare.Encode(payment), 6),
            iban, bic, amount, string.IsNullOrEmpty(vs) ? null : vs);
    }

}
