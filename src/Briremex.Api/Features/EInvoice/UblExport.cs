/*
 * Turns an issued invoice or credit note, together with company data, partner Peppol identifier,
 * stock items and VAT status, into a Peppol UBL XML document. Build first runs every check and
 * collects all problems, so the caller gets the full list at once. It then assigns each line a VAT
 * category and checks the summed lines against the stored document totals. Only if both steps pass
 * does it assemble the XML. ToBytes serialises the result for download, and FileName derives a
 * safe file name from the document number. The private helpers normalise codes and emit optional
 * elements.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.EInvoice;

/// Export vystavenej faktúry alebo dobropisu do e-faktúry Peppol BIS Billing 3.0
/// (EN 16931, syntax UBL). Pred skladaním XML prebehne kontrola údajov:
/// všetky chýbajúce alebo nesprávne údaje sa vrátia jedným zoznamom.
public static class UblExport
{
    /// E-faktúru možno vytvoriť z faktúry a z dobropisu.
    public static bool Supports(DocumentType type) =>
        type == DocumentType.Invoice || type == DocumentType.CreditNote;

    /// <summary>
    /// Returns either a null document with a non-empty error list, or the XML with an empty list.
    /// An unsupported document type stops at once with a single message. Every other check adds to
    /// the list and validation continues.
    /// </summary>
    public static UblExportResult Build(UblExportInput input)
    {
        var o = input.Document;
        var c = input.Company;
        var status = input.VatStatus;

        // Errors pile up here so that a draft with missing data reports everything in one pass,
        // not one problem per attempt.
        var errors = new List<string>();
        if (!Supports(o.Type))
            return new UblExportResult(null,
                new[] { "E-faktúru možno vytvoriť len z vydanej faktúry alebo vydaného dobropisu." });
        if (o.Status == DocumentStatus.Draft)
            errors.Add("doklad je rozpracovaný – najprv ho vystavte (e-faktúra nesie konečné číslo dokladu)");
        if (o.Status == DocumentStatus.Cancelled)
            errors.Add("doklad je stornovaný");

        var isCreditNote = o.Type == DocumentType.CreditNote;
        // Lines are sorted by LineNo, so error messages and output lines follow the document
        // order. An empty list only adds an error, and the loop below simply does nothing.
        var lines = o.Items.OrderBy(i => i.LineNo).ToList();
        if (lines.Count == 0) errors.Add("doklad nemá žiadnu položku");

        // Predávajúci: Peppol identifikátor firmy, ak nie je zadaný, sa odvodí z DIČ.
        var supplierEndpoint = PeppolIds.Parse(PeppolIds.Effective(c.PeppolId, c.Country, c.Dic));
        // Parse yields null when the company's explicit or derived identifier cannot be read, so a
        // missing DIČ and a malformed identifier give the same message.
        if (supplierEndpoint is null)
            errors.Add("Peppol identifikátor firmy – doplňte DIČ firmy (10 číslic) alebo identifikátor vo Firemných údajoch");
        if (string.IsNullOrWhiteSpace(c.Name))
            errors.Add("názov firmy");
        // Country accepts only two ASCII letters after trimming and upper-casing, so " sk "
        // becomes "SK" and "SVK" becomes null.
        var supplierCountry = Country(c.Country);
        if (supplierCountry is null)
            errors.Add("štát sídla firmy (dvojpísmenový kód, napríklad SK)");
        // supplierVat is the normalised VAT ID or null. It is used both by the requirement checks
        // further down and to decide whether a PartyTaxScheme is written.
        var supplierVat = VatId(c.IcDph);
        // Firma musí mať aspoň IČO alebo IČ DPH.
        if (string.IsNullOrWhiteSpace(c.Ico) && supplierVat is null)
            errors.Add("IČO alebo IČ DPH firmy");

        // Kupujúci.
        var buyerEndpoint = PeppolIds.Parse(input.BuyerPeppolId);
        // The endpoint error is reported only when a partner exists, so a document without a
        // partner gets one message, not two.
        if (string.IsNullOrWhiteSpace(o.PartnerName))
            errors.Add("odberateľ – doklad nemá partnera");
        else if (buyerEndpoint is null)
            errors.Add("Peppol identifikátor odberateľa – doplňte ho na karte partnera (slovenskému partnerovi stačí DIČ, zahraničnému ho treba zadať)");
        var buyerCountry = Country(o.PartnerCountry);
        if (buyerCountry is null)
            errors.Add("štát odberateľa (dvojpísmenový kód, napríklad SK)");
        var buyerVat = VatId(o.PartnerIcDph);

        // Položky: typ sumy rozhoduje o daňovej kategórii a výnimke.
        // Odpočet zálohy so sadzbou 0 % preberá typ sumy ostatných položiek s nulovou sadzbou.
        var built = new List<(DocumentItem Item, UblVatCategory Category, decimal Qty, decimal Price)>();
        // This finds the sum type of the first zero-rate line that is not an advance deduction and
        // has a resolvable sum type, or null if there is none. For example, an export line at 0 %
        // plus a 0 % advance deduction gives the deduction the export's sum type, so both land in
        // the same category.
        var advanceType = lines.Where(i => i.AdvanceDocumentId is null && i.VatRate == 0).Select(i =>
            VatSumTypes.EffectiveOf(o, i, i.StockItemId is { } sid ? input.Stock.GetValueOrDefault(sid) : null, status))
            .FirstOrDefault(t => t is not null);
        foreach (var item in lines)
        {
            // GetValueOrDefault returns null when the stock id is not in the dictionary, and
            // EffectiveOf then gets no stock item.
            var stock = item.StockItemId is { } sid ? input.Stock.GetValueOrDefault(sid) : null;
            // Only zero-rate advance deductions borrow the shared type; an advance line with a
            // non-zero rate resolves its own.
            var sumType = item.AdvanceDocumentId is not null && item.VatRate == 0
                ? advanceType
                : VatSumTypes.EffectiveOf(o, item, stock, status);

            // Režimy, ktoré e-faktúra nevie vyjadriť: platiteľ pri sadzbe 0 % s trojstranným
            // obchodom, OSS alebo prenesením daňovej povinnosti na odberateľa z tretej krajiny.
            var unsupported = status.IsVatPayer && item.VatRate == 0
                && (sumType?.Regime is SumTypeRegime.TriangularFirstCustomer or SumTypeRegime.Oss
                    || sumType?.Regime == SumTypeRegime.TaxByRecipient
                        && VatSumTypes.AreaOf(o.PartnerCountry, o.PartnerIcDph) == PartnerArea.Third);
            // A null category means either that the regime was flagged as unsupported above, or
            // that VatCategoryOf could not decide.
            var category = unsupported
                ? null
                : UblCodes.VatCategoryOf(item.VatRate, sumType, status.IsVatPayer);
            if (category is null)
            {
                // The first message covers an undecidable 0 % line. The second covers flagged
                // regimes and OSS. In both of those cases sumType is non-null, because its Regime
                // matched, so the null-forgiving access holds. The continue keeps the line out of
                // built.
                errors.Add(!unsupported && sumType?.Regime != SumTypeRegime.Oss
                    ? $"položka {item.LineNo}: pri sadzbe 0 % sa nedá určiť režim DPH – vyberte typ sumy položky (oslobodenie, dodanie do EÚ, vývoz, prenesenie daňovej povinnosti)"
                    : $"položka {item.LineNo}: režim DPH „{sumType!.Description}“ (typ sumy {sumType.Code}) e-faktúra zatiaľ nepodporuje");
                continue;
            }
            // A zero quantity is rejected and the line skipped, so no line with quantity 0 reaches
            // the XML.
            if (item.Quantity == 0) { errors.Add($"položka {item.LineNo}: množstvo je 0"); continue; }

            // Peppol nepripúšťa zápornú cenu – záporné znamienko ceny sa prenesie na množstvo.
            var (qty, price) = item.UnitPrice < 0
                ? (-item.Quantity, -item.UnitPrice)
                : (item.Quantity, item.UnitPrice);
            // The unit price after discount is rounded to 6 places, away from zero. For example,
            // unit price -10, quantity 2 and 15 % discount become quantity -2 and price 10 × 0.85
            // = 8.5.
            built.Add((item, category, qty, Math.Round(price * (1 - item.DiscountPercent / 100), 6, MidpointRounding.AwayFromZero)));
        }

        // categories reflects the lines before the O-to-E rewrite below. That rewrite replaces the
        // category with code E, 0 %, no exemption code and the outside-scope text.
        var categories = built.Select(l => l.Category).ToList();
        // Kategória „O“ (mimo predmetu dane) sa nesmie miešať s inými kategóriami;
        // v zmiešanom doklade sa také položky vykážu ako oslobodené („E“).
        if (categories.Any(x => x.Code == "O") && categories.Any(x => x.Code != "O"))
            built = built.Select(l => l.Category.Code == "O"
                ? (l.Item, new UblVatCategory("E", 0m, null, UblCodes.OutsideScopeText), l.Qty, l.Price)
                : l).ToList();
        // outside is true only when there is at least one line and every line is still O. After
        // the rewrite this means no other category was present.
        var outside = built.Count > 0 && built.All(l => l.Category.Code == "O");

        // IČ DPH predajcu je povinné pri kategóriách S, AE, K, G a E; pri dodaní
        // do iného členského štátu a pri prenesení daňovej povinnosti aj údaje odberateľa.
        var codes = built.Select(l => l.Category.Code).ToHashSet();
        // The checks use the codes after the rewrite, so former O lines in a mixed document count
        // as E and also require the supplier's VAT ID.
        if (codes.Overlaps(new[] { "S", "AE", "K", "G", "E" }) && supplierVat is null)
            errors.Add("IČ DPH firmy (s predponou štátu, napríklad SK2020123456)");
        if (codes.Contains("K") && buyerVat is null)
            errors.Add("IČ DPH odberateľa – dodanie do iného členského štátu (§ 43) ho vyžaduje");
        if (codes.Contains("AE") && buyerVat is null && string.IsNullOrWhiteSpace(o.PartnerIco))
            errors.Add("IČ DPH alebo IČO odberateľa – prenesenie daňovej povinnosti ho vyžaduje");
        if (string.IsNullOrWhiteSpace(o.OrderNumber))
            errors.Add("číslo objednávky alebo iná referencia odberateľa v poli Objednávka (Peppol ju vyžaduje – napríklad číslo objednávky alebo meno objednávajúceho)");
        if (isCreditNote && string.IsNullOrWhiteSpace(o.CreditedDocumentNumber))
            errors.Add("číslo pôvodnej faktúry – dobropis musí odkazovať na faktúru, ktorú opravuje (§ 85o ods. 5 zákona o DPH)");

        // Code "30" is the credit-transfer case, which needs an account. Spaces are stripped and
        // letters upper-cased, so "sk12 3456" becomes "SK123456".
        var paymentCode = UblCodes.PaymentMeans(o.PaymentMethod);
        var iban = (input.BankIban ?? "").Replace(" ", "").ToUpperInvariant();
        if (paymentCode == "30" && iban.Length == 0)
            errors.Add("IBAN firmy – doplňte bankový účet (platba prevodom)");
        // Only invoices require a due date. A credit note may carry one inside PaymentMeans
        // instead.
        if (!isCreditNote && o.DueDate is null) errors.Add("dátum splatnosti");
        // Doklad v cudzej mene potrebuje kurz: daň sa uvádza aj v eurách.
        var currency = (o.Currency ?? "EUR").Trim().ToUpperInvariant();
        if (currency.Length != 3) errors.Add("mena dokladu (trojpísmenový kód)");
        if (currency != "EUR" && o.ExchangeRate <= 0) errors.Add("kurz dokladu v cudzej mene");

        // From here on every value checked above is known to be present. This is what makes the
        // null-forgiving accesses below (endpoints, PartnerName, DueDate) hold.
        if (errors.Count > 0) return new UblExportResult(null, errors);

        // Rozpis DPH podľa kategórie a sadzby. Základ aj daň sú súčty uložených
        // položiek, nie prepočet ceny vynásobenej množstvom, takže sa od dokladu
        // nelíšia o haliere.
        var vatByCategory = built.GroupBy(l => (l.Category.Code, l.Category.Percent))
            .Select(g => (Category: g.First().Category, Base: g.Sum(l => l.Item.Net), Vat: g.Sum(l => l.Item.Vat)))
            .OrderByDescending(g => g.Category.Percent ?? -1m).ThenBy(g => g.Category.Code, StringComparer.Ordinal)
            .ToList();
        // net is summed from the stored line Net values. vat comes from the group sums, which add
        // up the same stored line Vat values.
        var net = built.Sum(l => l.Item.Net);
        var vat = vatByCategory.Sum(b => b.Vat);
        var gross = net + vat;

        // Any mismatch with the stored totals blocks the export with one message. Rounding is
        // applied on top of gross: for gross 120.02, Rounding -0.02 and TotalGross 120.00, the
        // check passes.
        if (net != o.TotalNet || vat != o.TotalVat || gross + o.Rounding != o.TotalGross)
            return new UblExportResult(null,
                new[] { "Súčty položiek a DPH sa nezhodujú s uloženou sumou faktúry. Skontrolujte pôvodný doklad." });

        // The supplier's PartyTaxScheme is left out when there is no VAT ID or when every line is
        // outside scope.
        var supplier = new XElement(UblCodes.Cac + "AccountingSupplierParty",
            new XElement(UblCodes.Cac + "Party",
                Endpoint(supplierEndpoint!.Value),
                PostalBlock(c.Street, c.City, c.Zip, supplierCountry),
                supplierVat is null || outside ? null : new XElement(UblCodes.Cac + "PartyTaxScheme",
                    new XElement(UblCodes.Cbc + "CompanyID", supplierVat), TaxScheme()),
                new XElement(UblCodes.Cac + "PartyLegalEntity",
                    new XElement(UblCodes.Cbc + "RegistrationName", c.Name.Trim()),
                    Opt("CompanyID", c.Ico),
                    Opt("CompanyLegalForm", OneLine(c.RegisterEntry))),
                string.IsNullOrWhiteSpace(c.Phone) && string.IsNullOrWhiteSpace(c.Email) ? null : new XElement(UblCodes.Cac + "Contact",
                    Opt("Telephone", c.Phone), Opt("ElectronicMail", c.Email))));

        // buyerEndpoint and PartnerName are non-null here, because validation above would
        // otherwise have returned.
        var customer = new XElement(UblCodes.Cac + "AccountingCustomerParty",
            new XElement(UblCodes.Cac + "Party",
                Endpoint(buyerEndpoint!.Value),
                PostalBlock(o.PartnerStreet, o.PartnerCity, o.PartnerZip, buyerCountry),
                // Pri doklade len s plneniami mimo predmetu dane sa IČ DPH neuvádza.
                buyerVat is null || outside ? null : new XElement(UblCodes.Cac + "PartyTaxScheme",
                    new XElement(UblCodes.Cbc + "CompanyID", buyerVat), TaxScheme()),
                new XElement(UblCodes.Cac + "PartyLegalEntity",
                    new XElement(UblCodes.Cbc + "RegistrationName", o.PartnerName!.Trim()),
                    Opt("CompanyID", o.PartnerIco))));

        // Poznámka: text nad položkami, text pod nimi a údaj o uplatnení dane
        // pri prijatí platby, spojené do jednej vety.
        var noteParts = string.Join(" ", new[]
        {
            OneLine(o.TextAbove),
            OneLine(o.TextBelow),
            o.VatOnPayment ? "daň sa uplatňuje na základe prijatia platby" : null,
        }.Where(x => !string.IsNullOrWhiteSpace(x)));

        // Built from the credited invoice number (credit notes only) plus advance document
        // numbers. Blank entries are dropped, duplicates removed, and each value is trimmed into
        // its own BillingReference.
        var references = (isCreditNote ? new[] { o.CreditedDocumentNumber } : [])
            .Concat(input.AdvanceNumbers).Where(n => !string.IsNullOrWhiteSpace(n))
            .Distinct().Select(n => new XElement(UblCodes.Cac + "BillingReference",
                new XElement(UblCodes.Cac + "InvoiceDocumentReference", new XElement(UblCodes.Cbc + "ID", n!.Trim()))))
            .ToList();

        // TaxPointDate sa uvádza, len ak sa dátum dodania pre DPH líši od dátumu
        // vystavenia. Pri dodaní do iného členského štátu (K) ide Delivery vždy –
        // bez zadaného dátumu dodania s dátumom dodania pre DPH.
        var separateTaxPoint = o.TaxDate != o.IssueDate ? new XElement(UblCodes.Cbc + "TaxPointDate", UblCodes.Date(o.TaxDate)) : null;
        // The delivery date is taken from DeliveryDate if set; otherwise, only for category K, it
        // falls back to the tax date. Otherwise there is no Delivery element.
        var deliveryDate = o.DeliveryDate ?? (codes.Contains("K") ? o.TaxDate : null);

        // DeliveryLocation carries only the buyer's country code and is added only for K lines.
        var delivery = deliveryDate is null ? null : new XElement(UblCodes.Cac + "Delivery",
            new XElement(UblCodes.Cbc + "ActualDeliveryDate", UblCodes.Date(deliveryDate.Value)),
            codes.Contains("K") ? new XElement(UblCodes.Cac + "DeliveryLocation",
                new XElement(UblCodes.Cac + "Address", new XElement(UblCodes.Cac + "Country",
                    new XElement(UblCodes.Cbc + "IdentificationCode", buyerCountry)))) : null);

        // PaymentMeans holds the credit note's optional due date and the variable symbol. The
        // account block with IBAN and optional BIC appears only for code "30".
        var payment = new XElement(UblCodes.Cac + "PaymentMeans",
            new XElement(UblCodes.Cbc + "PaymentMeansCode", paymentCode),
            isCreditNote && o.DueDate is { } due ? new XElement(UblCodes.Cbc + "PaymentDueDate", UblCodes.Date(due)) : null,
            Opt("PaymentID", o.VariableSymbol),
            paymentCode == "30" ? new XElement(UblCodes.Cac + "PayeeFinancialAccount",
                new XElement(UblCodes.Cbc + "ID", iban),
                string.IsNullOrWhiteSpace(input.BankBic) ? null : new XElement(UblCodes.Cac + "FinancialInstitutionBranch",
                    new XElement(UblCodes.Cbc + "ID", input.BankBic.Trim()))) : null);

        // A fixed settlement note is added only for a credit note with no due date and a positive
        // payable amount.
        var terms = isCreditNote && o.DueDate is null && gross + o.Rounding > 0 ? new XElement(UblCodes.Cac + "PaymentTerms",
            new XElement(UblCodes.Cbc + "Note", "Vyrovnanie dobropisu podľa dohody")) : null;

        // The first TaxTotal is in the document currency and holds the category subtotals.
        // Exemption reasons are written only here.
        var taxTotal = new List<XElement>
        {
            new(UblCodes.Cac + "TaxTotal", Money("TaxAmount", vat, currency),
                vatByCategory.Select(b => new XElement(UblCodes.Cac + "TaxSubtotal",
                    Money("TaxableAmount", b.Base, currency), Money("TaxAmount", b.Vat, currency),
                    TaxCategory("TaxCategory", b.Category, withReason: true)))),
        };
        // Pri cudzej mene ide druhý TaxTotal s daňou v eurách (TaxCurrencyCode).
        if (currency != "EUR")
            taxTotal.Add(new XElement(UblCodes.Cac + "TaxTotal",
                Money("TaxAmount", Infrastructure.Money.ToEur(vat, currency, o.ExchangeRate), "EUR")));

        // LineExtensionAmount and TaxExclusiveAmount are both net, because no document-level
        // allowances or charges are emitted. PayableRoundingAmount appears only when rounding is
        // non-zero.
        var totals = new XElement(UblCodes.Cac + "LegalMonetaryTotal",
            Money("LineExtensionAmount", net, currency),
            Money("TaxExclusiveAmount", net, currency),
            Money("TaxInclusiveAmount", gross, currency),
            o.Rounding == 0 ? null : Money("PayableRoundingAmount", o.Rounding, currency),
            Money("PayableAmount", gross + o.Rounding, currency));

        // The element names differ between the two UBL document types, and the line builder below
        // uses whichever fits.
        var lineElement = isCreditNote ? "CreditNoteLine" : "InvoiceLine";
        var quantityElement = isCreditNote ? "CreditedQuantity" : "InvoicedQuantity";
        var docLines = built.Select(l =>
        {
            // The line name is the first line of the description with whitespace collapsed,
            // falling back to "Položka" when blank. The full description is written only when it
            // spans several lines, with CR characters removed.
            var name = OneLine(l.Item.Description.Split('\n')[0]) ?? "Položka";
            // price is the absolute stored unit price before discount. It serves as BaseAmount,
            // and price minus the discounted price gives the allowance: for 10 at 15 %, that is 10
            // − 8.5 = 1.5. LineExtensionAmount uses the stored Net, not quantity × price.
            var price = Math.Abs(l.Item.UnitPrice);
            return new XElement(UblCodes.Cac + lineElement,
                new XElement(UblCodes.Cbc + "ID", l.Item.LineNo),
                new XElement(UblCodes.Cbc + quantityElement, new XAttribute("unitCode", UblCodes.UnitCode(l.Item.Unit)), UblCodes.Number(l.Qty)),
                Money("LineExtensionAmount", l.Item.Net, currency),
                new XElement(UblCodes.Cac + "Item",
                    l.Item.Description.Contains('\n') ? Opt("Description", l.Item.Description.Replace("\r", "")) : null,
                    new XElement(UblCodes.Cbc + "Name", name),
                    l.Item.StockItemId is { } id && input.Stock.TryGetValue(id, out var sic) && !string.IsNullOrWhiteSpace(sic.Code)
                        ? new XElement(UblCodes.Cac + "SellersItemIdentification", new XElement(UblCodes.Cbc + "ID", sic.Code!.Trim())) : null,
                    TaxCategory("ClassifiedTaxCategory", l.Category, withReason: false)),
                // Cena po zľave; zľava sa uvádza voči pôvodnej cene.
                new XElement(UblCodes.Cac + "Price", new XElement(UblCodes.Cbc + "PriceAmount",
                        new XAttribute("currencyID", currency), UblCodes.Number(l.Price)),
                    l.Item.DiscountPercent == 0 ? null : new XElement(UblCodes.Cac + "AllowanceCharge",
                        new XElement(UblCodes.Cbc + "ChargeIndicator", "false"),
                        new XElement(UblCodes.Cbc + "Amount", new XAttribute("currencyID", currency), UblCodes.Number(price - l.Price)),
                        new XElement(UblCodes.Cbc + "BaseAmount", new XAttribute("currencyID", currency), UblCodes.Number(price)))));
        });

        // The root element's name and namespace depend on the document type.
        var invoiceElement = isCreditNote ? UblCodes.CreditNote + "CreditNote" : UblCodes.Invoice + "Invoice";
        // Header content must follow the element order of the UBL schemas. The two branches below
        // differ because Invoice and CreditNote place TaxPointDate, the type code and Note in
        // different positions.
        var header = new List<object?>
        {
            new XAttribute(XNamespace.Xmlns + "cac", UblCodes.Cac),
            new XAttribute(XNamespace.Xmlns + "cbc", UblCodes.Cbc),
            new XElement(UblCodes.Cbc + "CustomizationID", UblCodes.CustomizationId),
            new XElement(UblCodes.Cbc + "ProfileID", UblCodes.ProfileId),
            new XElement(UblCodes.Cbc + "ID", o.Number.Trim()),
            new XElement(UblCodes.Cbc + "IssueDate", UblCodes.Date(o.IssueDate)),
        };
        if (isCreditNote)
        {
            header.AddRange(new object?[]
            {
                separateTaxPoint,
                new XElement(UblCodes.Cbc + "CreditNoteTypeCode", UblCodes.CreditNoteTypeCode),
                Opt("Note", noteParts)
            });
        }
        else
        {
            // DueDate is non-null here, because invoices without one failed validation.
            header.AddRange(new object?[]
            {
                new XElement(UblCodes.Cbc + "DueDate", UblCodes.Date(o.DueDate!.Value)),
                new XElement(UblCodes.Cbc + "InvoiceTypeCode", UblCodes.InvoiceTypeCode),
                Opt("Note", noteParts),
                separateTaxPoint
            });
        }
        // Null entries are ignored by the XElement constructor, and the element lists (references,
        // taxTotal, docLines) are added as individual children.
        header.AddRange(new object?[]
        {
            new XElement(UblCodes.Cbc + "DocumentCurrencyCode", currency),
            currency != "EUR" ? new XElement(UblCodes.Cbc + "TaxCurrencyCode", "EUR") : null,
            new XElement(UblCodes.Cac + "OrderReference", new XElement(UblCodes.Cbc + "ID", o.OrderNumber.Trim())),
            references,
            string.IsNullOrWhiteSpace(o.ContractNumber) ? null : new XElement(UblCodes.Cac + "ContractDocumentReference",
                new XElement(UblCodes.Cbc + "ID", o.ContractNumber.Trim())),
            supplier,
            customer,
            delivery,
            payment,
            terms,
            taxTotal,
            totals,
            docLines,
        });

        // Success always pairs the document with an empty error array.
        return new UblExportResult(
            new XDocument(new XDeclaration("1.0", "UTF-8", null),
                new XElement(invoiceElement, header)),
            Array.Empty<string>());
    }

    /// Hotová správa na stiahnutie.
    public static byte[] ToBytes(XDocument xml)
    {
        // UTF8Encoding(false) writes no byte-order mark. The writer is disposed in the inner using
        // so that everything is flushed before ToArray reads the stream.
        using var stream = new MemoryStream();
        using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            xml.Save(writer);
        return stream.ToArray();
    }

    /// Názov súboru odvodený od čísla dokladu.
    public static string FileName(Document d) =>
        new string(d.Number.Select(ch => char.IsAsciiLetterOrDigit(ch) || ch == '-' || ch == '_' ? ch : '-').ToArray()) + ".xml";

    /// <summary>
    /// Returns null for null, blank or malformed input, which validation reports as a missing
    /// country.
    /// </summary>
    private static string? Country(string? c)
    {
        var v = c?.Trim().ToUpperInvariant();
        return v?.Length == 2 && v.All(char.IsAsciiLetter) ? v : null;
    }

    // IČ DPH bez medzier, s dvojpísmenovou predponou štátu.
    private static string? VatId(string? v)
    {
        // Only spaces are removed. The result must have at least four characters and start with
        // two ASCII letters, so "sk 2020123456" becomes "SK2020123456" and a bare number becomes
        // null.
        var s = v?.Replace(" ", "").ToUpperInvariant();
        return s is { Length: > 3 } && char.IsAsciiLetter(s[0]) && char.IsAsciiLetter(s[1]) ? s : null;
    }

    /// <summary>
    /// Splits on CR and LF, trims each piece, drops empty pieces and joins the rest with single
    /// spaces. For example, "a\r\n  b " becomes "a b", and blank input gives null.
    /// </summary>
    private static string? OneLine(string? s) => string.IsNullOrWhiteSpace(s)
        ? null : string.Join(" ", s.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    /// <summary>
    /// The amount text comes from UblCodes.Amount, and every call site passes the matching
    /// currency.
    /// </summary>
    private static XElement Money(string name, decimal v, string currency) =>
        new(UblCodes.Cbc + name, new XAttribute("currencyID", currency), UblCodes.Amount(v));

    /// <summary>
    /// Returning null lets XElement constructors skip the element entirely, so blank values never
    /// produce empty tags. Non-blank values are trimmed.
    /// </summary>
    private static XElement? Opt(string name, string? v) =>
        string.IsNullOrWhiteSpace(v) ? null : new XElement(UblCodes.Cbc + name, v.Trim());

    private static XElement TaxScheme() =>
        new(UblCodes.Cac + "TaxScheme", new XElement(UblCodes.Cbc + "ID", "VAT"));

    /// <summary>
    /// Street, city and postal code are optional, but the Country element is always written, using
    /// the already validated code.
    /// </summary>
    private static XElement PostalBlock(string? street, string? city, string? zip, string? country) =>
        new(UblCodes.Cac + "PostalAddress",
            Opt("StreetName", street),
            Opt("CityName", city),
            Opt("PostalZone", zip),
            new XElement(UblCodes.Cac + "Country", new XElement(UblCodes.Cbc + "IdentificationCode", country)));

    private static XElement Endpoint((string Scheme, string Id) id) =>
        new(UblCodes.Cbc + "EndpointID", new XAttribute("schemeID", id.Scheme), id.Id);

    /// <summary>
    /// Percent is left out when the category has none. Exemption code and text are written only
    /// when withReason is true, which here means in TaxSubtotal and not on each line.
    /// </summary>
    private static XElement TaxCategory(string element, UblVatCategory v, bool withReason) =>
        new(UblCodes.Cac + element,
            new XElement(UblCodes.Cbc + "ID", v.Code),
            v.Percent is { } percent ? new XElement(UblCodes.Cbc + "Percent", UblCodes.Number(percent)) : null,
            withReason ? Opt("TaxExemptionReasonCode", v.ExemptionCode) : null,
            withReason ? Opt("TaxExemptionReason", v.ExemptionText) : null,
            TaxScheme());
}
