/*
 * Checks a parsed UBL 2.1 invoice or credit note against Peppol, EN 16931 and Slovak business
 * rules, and returns every violation it finds instead of stopping at the first. Check first
 * decides the document kind from the root name and returns at once if it is neither. Otherwise it
 * checks the header, checks both parties through CheckParty, and then checks each line while
 * recording a (category, percent, net amount) tuple for it. The totals, the VAT breakdown and the
 * VAT-id rules are then compared against those recorded tuples. All findings go into one list,
 * which CheckParty also appends to, and small null-tolerant readers (Text, Number, IsDate, VatId,
 * LegalCompanyId) supply the values.
 */
using System.Globalization;
using System.Xml.Linq;

namespace Briremex.Api.Features.EInvoice;

/// <summary>Porušenie pravidla e-faktúry: kód pravidla (Peppol, EN 16931 alebo slovenský) a popis.</summary>
public record UblViolation(string Rule, string Message);

/// <summary>
///     Pravidlá EN 16931 pre Peppol BIS Billing 3.0. Každé pravidlo hlási svoj kód
///     (Peppol, EN 16931 alebo slovenský).
/// </summary>
public static class UblRules
{
    // Kódy dokladov podľa EN 16931 UNTDID 1001 povolené profilom Peppol.
    private static readonly HashSet<string> InvoiceTypes = ["71", "80", "82", "84", "102", "218", "219", "326", "331", "380", "382", "383", "384", "386", "388", "393", "395", "553", "575", "623", "780", "817", "870", "875", "876", "877"];
    /// <summary>
    /// Allowed CreditNoteTypeCode values. Check picks this set or InvoiceTypes by the root element,
    /// so a code that is valid for one document kind is reported when it appears on the other.
    /// </summary>
    private static readonly HashSet<string> CreditNoteTypes = ["381", "396", "81", "83", "532"];
    /// <summary>
    /// Categories whose breakdown tax amount must be exactly 0 (BR-x-09). O is included here, but
    /// the line-level percent check leaves O out because an O line must carry no percent at all.
    /// </summary>
    private static readonly string[] ZeroTaxCategories = ["E", "AE", "K", "G", "O", "Z"];

    /// <summary>
    /// Compares the full namespace-qualified name, so an Invoice root in another namespace does not
    /// count. A document without a root gives false.
    /// </summary>
    public static bool IsInvoice(XDocument doc) =>
        doc.Root?.Name == UblCodes.Invoice + "Invoice";

    /// <summary>
    /// Same namespace-qualified comparison as IsInvoice, applied to the credit note root.
    /// </summary>
    public static bool IsCreditNote(XDocument doc) =>
        doc.Root?.Name == UblCodes.CreditNote + "CreditNote";

    /// <summary>
    /// Returns an empty list when no rule fails. requireCreditedInvoice only has an effect on
    /// credit notes, where it turns on SK-85o-5.
    /// </summary>
    public static List<UblViolation> Check(XDocument doc, bool requireCreditedInvoice = false)
    {
        // Filled only through the local Add at the end of the method.
        var v = new List<UblViolation>();
        var isCreditNote = IsCreditNote(doc);
        if (!isCreditNote && !IsInvoice(doc))
        {
            // Every later lookup depends on the UBL namespaces, so an unknown root ends the check
            // with this single violation.
            Add("UBL", "Koreňový prvok nie je UBL 2.1 Invoice ani CreditNote.");
            return v;
        }

        // Not null here, because IsInvoice and IsCreditNote return true only for an existing root.
        var root = doc.Root!;

        // Flags every leaf element whose text is empty or whitespace, one violation per element.
        // An element that carries only attributes counts as empty.
        foreach (var empty in root.DescendantsAndSelf().Where(e => !e.HasElements && string.IsNullOrWhiteSpace(e.Value)))
        {
            Add("PEPPOL-EN16931-R008", "Prázdny prvok " + empty.Name.LocalName + ".");
        }

        // Searches the whole document for GLN identifiers (schemeID 0088) on EndpointID,
        // CompanyID, or an ID inside PartyIdentification. The message does not say which element
        // failed.
        foreach (var gln in root.Descendants().Where(e =>
            e.Attribute("schemeID")?.Value == "0088" && (
                e.Name == UblCodes.Cbc + "EndpointID"
                || e.Name == UblCodes.Cbc + "CompanyID"
                || (e.Name == UblCodes.Cbc + "ID" && e.Parent?.Name == UblCodes.Cac + "PartyIdentification"))))
        {
            if (!PeppolIds.HasGlnChecksum(gln.Value.Trim()))
            {
                Add("PEPPOL-COMMON-R040", "Identifikátor GLN má neplatnú kontrolnú číslicu.");
            }
        }

        // BT-24 a BT-23: Peppol BIS Billing verzia 3.0.
        var customizationId = Text(root.Element(UblCodes.Cbc + "CustomizationID"));
        // Text returns null for both a missing element and a blank one, so both are reported as
        // missing.
        if (customizationId is null)
        {
            Add("BR-01", "Chýba identifikátor špecifikácie (BT-24).");
        }
        else if (!customizationId.StartsWith(UblCodes.CustomizationId, StringComparison.Ordinal))
        {
            Add("PEPPOL-EN16931-R004", "Identifikátor špecifikácie nie je Peppol BIS Billing 3.0.");
        }

        var profileId = Text(root.Element(UblCodes.Cbc + "ProfileID"));
        if (profileId is null)
        {
            Add("PEPPOL-EN16931-R001", "Chýba obchodný proces (BT-23).");
        }
        else if (!System.Text.RegularExpressions.Regex.IsMatch(profileId, @"^urn:fdc:peppol\.eu:2017:poacc:billing:\d{2}:1\.0$"))
        {
            Add("PEPPOL-EN16931-R007", "Obchodný proces nemá schválený identifikátor.");
        }

        if (Text(root.Element(UblCodes.Cbc + "ID")) is null)
        {
            Add("BR-02", "Chýba číslo faktúry (BT-1).");
        }

        // IsDate(null) is false, so a missing date and a malformed date both give BR-03.
        if (!IsDate(Text(root.Element(UblCodes.Cbc + "IssueDate"))))
        {
            Add("BR-03", "Chýba alebo je chybný dátum vyhotovenia (BT-2).");
        }

        // BT-9 dátum splatnosti, BT-7 dátum zdaniteľného dodania.
        foreach (var name in new[] { "DueDate", "TaxPointDate" })
        {
            // These dates are optional and are checked only when the element exists. A present but
            // blank element still fails, because Text yields null and IsDate(null) is false.
            var date = root.Element(UblCodes.Cbc + name);
            if (date is not null && !IsDate(Text(date)))
            {
                Add("PEPPOL-EN16931-F001", "Dátum " + name + " nie je v tvare RRRR-MM-DD.");
            }
        }

        // Invoices and credit notes carry the type code in differently named elements.
        var typeCode = Text(root.Element(UblCodes.Cbc + (isCreditNote ? "CreditNoteTypeCode" : "InvoiceTypeCode")));
        if (typeCode is null)
        {
            Add("BR-04", "Chýba kód typu faktúry (BT-3).");
        }
        else if (!(isCreditNote ? CreditNoteTypes : InvoiceTypes).Contains(typeCode))
        {
            Add(isCreditNote ? "PEPPOL-EN16931-P0101" : "PEPPOL-EN16931-P0100", $"Kód typu dokladu {typeCode} nie je v profile povolený.");
        }

        var currency = Text(root.Element(UblCodes.Cbc + "DocumentCurrencyCode"));
        // Only the length is checked, so any three characters pass.
        if (currency is null || currency.Length != 3)
        {
            Add("BR-05", "Chýba kód meny faktúry (BT-5).");
        }

        var taxCurrency = Text(root.Element(UblCodes.Cbc + "TaxCurrencyCode"));
        // An ordinal, case-sensitive comparison. An absent tax currency is never reported here.
        if (taxCurrency is not null && taxCurrency == currency)
        {
            Add("PEPPOL-EN16931-R005", "Mena DPH (BT-6) sa musí líšiť od meny faktúry.");
        }

        // Counts only Note elements that are direct children of the root.
        if (root.Elements(UblCodes.Cbc + "Note").Count() > 1)
        {
            Add("PEPPOL-EN16931-R002", "Na úrovni dokladu je povolená najviac jedna poznámka.");
        }

        // Either a buyer reference or an order reference ID is enough.
        if (Text(root.Element(UblCodes.Cbc + "BuyerReference")) is null
            && Text(root.Element(UblCodes.Cac + "OrderReference")?.Element(UblCodes.Cbc + "ID")) is null)
        {
            Add("PEPPOL-EN16931-R003", "Chýba referencia kupujúceho (BT-10) alebo číslo objednávky (BT-13).");
        }

        // BT-25 dobropisu: číslo pôvodnej faktúry, ak ho volajúci vyžaduje.
        if (requireCreditedInvoice && isCreditNote
            && Text(root.Element(UblCodes.Cac + "BillingReference")?.Element(UblCodes.Cac + "InvoiceDocumentReference")?.Element(UblCodes.Cbc + "ID")) is null)
        {
            Add("SK-85o-5", "Dobropis nenesie poradové číslo pôvodnej faktúry (BT-25).");
        }

        // Strany.
        var seller = root.Element(UblCodes.Cac + "AccountingSupplierParty")?.Element(UblCodes.Cac + "Party");
        // Either party may be null. CheckParty then reports its name, address and endpoint as
        // missing.
        var buyer = root.Element(UblCodes.Cac + "AccountingCustomerParty")?.Element(UblCodes.Cac + "Party");
        CheckParty(v, seller, true);
        CheckParty(v, buyer, false);

        // VatId takes the first PartyTaxScheme whose TaxScheme ID is VAT.
        var sellerVat = VatId(seller);
        // True when any seller PartyTaxScheme has a non-blank CompanyID, whatever its tax scheme.
        // It is used below as an alternative to a VAT id.
        var sellerRepresentative = seller is not null
            && seller.Elements(UblCodes.Cac + "PartyTaxScheme").Any(t => Text(t.Element(UblCodes.Cbc + "CompanyID")) is not null);
        var buyerVat = VatId(buyer);

        // BR-CO-26: aspoň jeden z troch identifikátorov predávajúceho.
        if (sellerVat is null && LegalCompanyId(seller) is null
            && (seller is null || seller
                .Elements(UblCodes.Cac + "PartyIdentification")
                .All(p => Text(p.Element(UblCodes.Cbc + "ID")) is null)))
        {
            Add("BR-CO-26", "Predávajúceho nemožno identifikovať – chýba identifikátor, IČO aj IČ DPH.");
        }

        // Riadky. BR-16: doklad má aspoň jeden riadok.
        var lines = root.Elements(UblCodes.Cac + (isCreditNote ? "CreditNoteLine" : "InvoiceLine")).ToList();
        if (lines.Count == 0)
        {
            Add("BR-16", "Faktúra nemá žiadny riadok.");
        }

        // Filled only for lines that have a tax category. A missing line amount is stored as 0.
        // The totals and breakdown checks further down read this list.
        var lineCategories = new List<(string Code, decimal? Percent, decimal Amount)>();
        foreach (var line in lines)
        {
            // The "?" placeholder keeps the messages below readable when a line has no ID.
            var id = Text(line.Element(UblCodes.Cbc + "ID")) ?? "?";
            if (id == "?")
            {
                Add("BR-21", "Riadok nemá identifikátor.");
            }

            // Invoices use InvoicedQuantity and credit notes use CreditedQuantity.
            var quantityElement = line.Element(UblCodes.Cbc + (isCreditNote ? "CreditedQuantity" : "InvoicedQuantity"));
            var quantity = Number(quantityElement);
            if (!quantity.HasValue)
            {
                Add("BR-22", $"Riadok {id}: chýba množstvo.");
            }

            var unitCode = quantityElement?.Attribute("unitCode")?.Value;
            // Accepts two or three ASCII letters or digits, such as C62. A missing attribute, a
            // single character or a four-character code fails.
            if (unitCode is null or { Length: < 2 or > 3 } || !unitCode.All(char.IsAsciiLetterOrDigit))
            {
                Add("BR-23", $"Riadok {id}: chýba kód mernej jednotky (UN/ECE Rec 20).");
            }

            var lineNet = Number(line.Element(UblCodes.Cbc + "LineExtensionAmount"));
            if (!lineNet.HasValue)
            {
                Add("BR-24", $"Riadok {id}: chýba suma riadku bez DPH.");
            }

            var item = line.Element(UblCodes.Cac + "Item");
            if (Text(item?.Element(UblCodes.Cbc + "Name")) is null)
            {
                Add("BR-25", $"Riadok {id}: chýba názov položky.");
            }

            var price = line.Element(UblCodes.Cac + "Price");
            // Only the first Price element is read, and an unparseable amount counts as missing.
            var unitPrice = Number(price?.Element(UblCodes.Cbc + "PriceAmount"));
            if (!unitPrice.HasValue)
            {
                Add("BR-26", $"Riadok {id}: chýba cena položky.");
            }
            else if (unitPrice < 0)
            {
                Add("BR-27", $"Riadok {id}: cena položky je záporná.");
            }

            // Defaults to 1 when the element is missing or unparseable. A zero or negative value
            // is reported and reset to 1, so the division in the line-total check cannot divide by
            // zero.
            var baseQuantity = Number(price?.Element(UblCodes.Cbc + "BaseQuantity")) ?? 1;
            if (baseQuantity <= 0)
            {
                Add("PEPPOL-EN16931-R121", $"Riadok {id}: základné množstvo ceny musí byť kladné.");
                baseQuantity = 1;
            }

            // PEPPOL-EN16931-R046: po zľave v cene riadku platí základná cena mínus zľava.
            var priceAllowance = price?.Element(UblCodes.Cac + "AllowanceCharge");
            // Runs only when the price allowance has a parseable BaseAmount and the price itself
            // parsed. Only the first AllowanceCharge under Price is read.
            if (priceAllowance is not null
                && Number(priceAllowance.Element(UblCodes.Cbc + "BaseAmount")) is { } priceBaseAmount
                && unitPrice.HasValue)
            {
                // A missing discount counts as 0. The comparison is exact, so base 10.00 with
                // discount 1.50 requires a price of exactly 8.50.
                var priceDiscount = Number(priceAllowance.Element(UblCodes.Cbc + "Amount")) ?? 0;
                if (unitPrice.Value != priceBaseAmount - priceDiscount)
                {
                    Add("PEPPOL-EN16931-R046", $"Riadok {id}: cena po zľave sa nerovná cene pred zľavou mínus zľava.");
                }
            }

            // ChargeIndicator must be exactly "true" or "false" after trimming. Any other spelling
            // falls into neither sum, and a missing Amount counts as 0.
            var lineCharges = line.Elements(UblCodes.Cac + "AllowanceCharge")
                .Where(a => a.Element(UblCodes.Cbc + "ChargeIndicator")?.Value.Trim() == "true")
                .Sum(a => Number(a.Element(UblCodes.Cbc + "Amount")) ?? 0);
            var lineAllowances = line.Elements(UblCodes.Cac + "AllowanceCharge")
                .Where(a => a.Element(UblCodes.Cbc + "ChargeIndicator")?.Value.Trim() == "false")
                .Sum(a => Number(a.Element(UblCodes.Cbc + "Amount")) ?? 0);

            // The quantity is parsed again here because the expected amount needs its value, not
            // just whether it exists.
            if (lineNet.HasValue && unitPrice.HasValue && Number(quantityElement) is { } quantityValue)
            {
                // Example: quantity 3, price 10, base 2 gives 15. Adding a charge of 1 and an
                // allowance of 0.50 gives 15.50.
                var expected = quantityValue * (unitPrice.Value / baseQuantity) + lineCharges - lineAllowances;
                // Tolerance is strictly above 0.02. For an expected 15.50, an amount of 15.52
                // passes and 15.53 is reported.
                if (Math.Abs(lineNet.Value - expected) > 0.02m)
                {
                    Add("PEPPOL-EN16931-R120", $"Riadok {id}: suma riadku sa nerovná množstvo × cena + prirážky − zľavy.");
                }
            }

            // BR-CO-04 a BR-X-05: kategória a sadzba DPH položky.
            var taxCategory = item?.Element(UblCodes.Cac + "ClassifiedTaxCategory");
            var category = Text(taxCategory?.Element(UblCodes.Cbc + "ID"));
            if (category is null)
            {
                Add("BR-CO-04", $"Riadok {id}: chýba kategória DPH položky.");
            }
            else
            {
                // taxCategory is not null here because category was read from it.
                var percent = Number(taxCategory!.Element(UblCodes.Cbc + "Percent"));

                // Category O must omit the percent entirely, while S needs a percent above 0.
                if (category == "O" && percent.HasValue)
                {
                    Add("BR-O-05", $"Riadok {id}: položka mimo predmetu dane nesmie niesť sadzbu DPH.");
                }

                if (category == "S" && (!percent.HasValue || percent.Value <= 0))
                {
                    Add("BR-S-05", $"Riadok {id}: položka so základnou alebo zníženou sadzbou musí niesť sadzbu väčšiu ako 0.");
                }

                if (category is "E" or "AE" or "K" or "G" or "Z")
                {
                    // For these categories a missing percent is reported just like a non-zero one.
                    if (!percent.HasValue || percent.Value != 0)
                    {
                        // Kategória K používa v kóde pravidla predponu IC.
                        Add($"BR-{(category == "K" ? "IC" : category)}-05", $"Riadok {id}: sadzba DPH položky kategórie {category} musí byť 0.");
                    }
                }

                // The category and percent are recorded even when the line broke percent rules, so
                // the breakdown checks still see it.
                lineCategories.Add((category, percent, lineNet ?? 0));
            }
        }

        // BR-12 až BR-15: súčty dokladu.
        var monetary = root.Element(UblCodes.Cac + "LegalMonetaryTotal");
        // Each total is parsed independently, and each missing or unparseable one gets its own
        // rule below.
        var lineSum = Number(monetary?.Element(UblCodes.Cbc + "LineExtensionAmount"));
        var netSum = Number(monetary?.Element(UblCodes.Cbc + "TaxExclusiveAmount"));
        var grossSum = Number(monetary?.Element(UblCodes.Cbc + "TaxInclusiveAmount"));
        var payable = Number(monetary?.Element(UblCodes.Cbc + "PayableAmount"));
        if (!lineSum.HasValue)
        {
            Add("BR-12", "Chýba súčet riadkov bez DPH (BT-106).");
        }

        if (!netSum.HasValue)
        {
            Add("BR-13", "Chýba suma bez DPH (BT-109).");
        }

        if (!grossSum.HasValue)
        {
            Add("BR-14", "Chýba suma s DPH (BT-112).");
        }

        if (!payable.HasValue)
        {
            Add("BR-15", "Chýba suma na úhradu (BT-115).");
        }

        // BR-CO-11/12 agregujú zľavy a prirážky na úrovni dokladu.
        var allowanceElements = root.Elements(UblCodes.Cac + "AllowanceCharge").ToList();
        var docAllowances = allowanceElements
            .Where(a => a.Element(UblCodes.Cbc + "ChargeIndicator")?.Value.Trim() == "false")
            .Sum(a => Number(a.Element(UblCodes.Cbc + "Amount")) ?? 0);
        var docCharges = allowanceElements
            .Where(a => a.Element(UblCodes.Cbc + "ChargeIndicator")?.Value.Trim() == "true")
            .Sum(a => Number(a.Element(UblCodes.Cbc + "Amount")) ?? 0);
        // A missing total counts as 0, so it may be omitted when there are no allowances. The
        // comparison is otherwise exact.
        if ((Number(monetary?.Element(UblCodes.Cbc + "AllowanceTotalAmount")) ?? 0) != docAllowances)
        {
            Add("BR-CO-11", "Súčet zliav dokladu (BT-107) sa nerovná zľavám na úrovni dokladu.");
        }

        if ((Number(monetary?.Element(UblCodes.Cbc + "ChargeTotalAmount")) ?? 0) != docCharges)
        {
            Add("BR-CO-12", "Súčet prirážok dokladu (BT-108) sa nerovná prirážkam na úrovni dokladu.");
        }

        if (lineSum.HasValue)
        {
            // Sums only lines that have a tax category, rounding half away from zero to two
            // places. For example, line amounts totalling 10.005 must be declared as 10.01.
            if (lineSum.Value != Math.Round(lineCategories.Sum(x => x.Amount), 2, MidpointRounding.AwayFromZero))
            {
                Add("BR-CO-10", "Súčet riadkov (BT-106) sa nerovná súčtu súm riadkov (BT-131).");
            }
        }

        // BR-CO-13: suma bez DPH = súčet riadkov − zľavy + prirážky.
        if (lineSum.HasValue && netSum.HasValue
            && netSum.Value != lineSum.Value - docAllowances + docCharges)
        {
            Add("BR-CO-13", "Suma bez DPH (BT-109) sa nerovná súčtu riadkov − zľavy + prirážky.");
        }

        // BR-CO-18: doklad nesie jeden súčet DPH s rozpisom podľa kategórií.
        var taxTotals = root.Elements(UblCodes.Cac + "TaxTotal").ToList();
        var taxTotalsWithSubtotals = taxTotals
            .Where(t => t.Elements(UblCodes.Cac + "TaxSubtotal").Any())
            .ToList();
        if (taxTotalsWithSubtotals.Count != 1)
        {
            // Having none gives BR-CO-18, and having more than one gives R053.
            Add(taxTotalsWithSubtotals.Count == 0 ? "BR-CO-18" : "PEPPOL-EN16931-R053",
                "Doklad musí mať práve jeden súčet DPH s rozpisom podľa kategórií.");
        }

        var taxTotal = taxTotalsWithSubtotals.FirstOrDefault()?.Element(UblCodes.Cbc + "TaxAmount");
        var taxTotalAmount = Number(taxTotal);
        // The index [0] is only evaluated when taxTotalAmount has a value, which means the list is
        // not empty. The currency must match the document currency exactly.
        if (!taxTotalAmount.HasValue || taxTotalsWithSubtotals[0].Element(UblCodes.Cbc + "TaxAmount")?.Attribute("currencyID")?.Value != currency)
        {
            Add("BR-CO-15", "V súčte DPH chýba platná suma dane v mene dokladu (BT-110).");
        }

        // BR-CO-14 porovnáva rozpis iba so súčtom nesúcim sumu v mene faktúry.
        var subtotalElements = taxTotals
            .SelectMany(t => t.Elements(UblCodes.Cac + "TaxSubtotal"))
            .ToList();

        if (taxCurrency is not null)
        {
            // PEPPOL-EN16931-R054: pri mene DPH je druhý súčet DPH bez rozpisu
            // so sumou v účtovnej mene (BT-111).
            var withoutSubtotals = taxTotals.Where(t => !t.Elements(UblCodes.Cac + "TaxSubtotal").Any()).ToList();
            // With a tax currency there must be exactly one TaxTotal without breakdown. Its
            // TaxAmount must parse and carry the tax currency.
            if (withoutSubtotals.Count != 1)
            {
                Add("PEPPOL-EN16931-R054", "Pri mene DPH (BT-6) musí byť práve jeden súčet DPH bez rozpisu (BT-111).");
            }
            else
            {
                var accountingTax = Number(withoutSubtotals[0].Element(UblCodes.Cbc + "TaxAmount"));
                if (!accountingTax.HasValue || withoutSubtotals[0].Element(UblCodes.Cbc + "TaxAmount")?.Attribute("currencyID")?.Value != taxCurrency)
                {
                    Add("BR-53", "Chýba suma DPH v účtovnej mene (BT-111).");
                }
                else if (taxTotalAmount.HasValue
                    && Math.Sign(taxTotalAmount.Value) * Math.Sign(accountingTax.Value) < 0)
                {
                    Add("PEPPOL-EN16931-R055", "Suma DPH a suma DPH v účtovnej mene majú opačné znamienko.");
                }
            }
        }
        else if (taxTotals.Count > 1)
        {
            // Bez meny DPH je druhý súčet DPH porušením.
            Add("PEPPOL-EN16931-R054", "Druhý súčet DPH je povolený len pri mene DPH (BT-6).");
        }

        // The (code, percent) pairs from the breakdowns, compared later with the categories found
        // on the lines.
        var subtotalCategories = new List<(string Code, decimal? Percent)>();
        foreach (var subtotal in subtotalElements)
        {
            var taxable = Number(subtotal.Element(UblCodes.Cbc + "TaxableAmount"));
            var tax = Number(subtotal.Element(UblCodes.Cbc + "TaxAmount"));
            var taxCategory = subtotal.Element(UblCodes.Cac + "TaxCategory");
            var code = Text(taxCategory?.Element(UblCodes.Cbc + "ID"));
            // A missing or unparseable percent gives null.
            var percent = Number(taxCategory?.Element(UblCodes.Cbc + "Percent"));

            if (!taxable.HasValue)
            {
                Add("BR-45", "Rozpis DPH nemá základ dane (BT-116).");
            }

            if (!tax.HasValue)
            {
                Add("BR-46", "Rozpis DPH nemá sumu dane (BT-117).");
            }

            // Without a code, this breakdown skips all remaining checks and is not recorded, so
            // lines of any category can then be reported as lacking a breakdown.
            if (code is null)
            {
                Add("BR-47", "Rozpis DPH nemá kód kategórie (BT-118).");
                continue;
            }

            // Only category O may leave out the percent.
            if (code != "O" && !percent.HasValue)
            {
                Add("BR-48", $"Rozpis DPH kategórie {code} nemá sadzbu (BT-119).");
            }

            subtotalCategories.Add((code, percent));
            // Rule codes use IC in place of K.
            var ruleSuffix = code == "K" ? "IC" : code;

            if (taxable.HasValue && tax.HasValue)
            {
                // BR-CO-17: daň sa rovná základ × sadzba.
                if (Math.Abs(Math.Abs(tax.Value) - Math.Round(Math.Abs(taxable.Value) * (percent ?? 0) / 100, 2, MidpointRounding.AwayFromZero)) >= 1)
                {
                    Add("BR-CO-17", $"Daň kategórie {code} {percent} % sa nerovná základ × sadzba.");
                }

                if (ZeroTaxCategories.Contains(code) && tax.Value != 0)
                {
                    Add($"BR-{ruleSuffix}-09", $"Daň kategórie {code} musí byť 0.");
                }

                // Adds up the line amounts with the same code and percent (a null percent matches
                // a null percent), then adds document-level charges and subtracts allowances with
                // the same category. Here any indicator other than "true" counts as an allowance.
                // Example: lines of 100 and 50 at S 20 with a document allowance of 10 at S 20
                // give 140.
                var classifiedLines = lineCategories
                    .Where(x => x.Code == code && x.Percent == percent)
                    .Sum(x => x.Amount) + allowanceElements
                    .Where(a => Text(a.Element(UblCodes.Cac + "TaxCategory")?.Element(UblCodes.Cbc + "ID")) == code
                        && Number(a.Element(UblCodes.Cac + "TaxCategory")?.Element(UblCodes.Cbc + "Percent")) == percent)
                    .Sum(a => (a.Element(UblCodes.Cbc + "ChargeIndicator")?.Value.Trim() == "true" ? 1m : -1m)
                        * (Number(a.Element(UblCodes.Cbc + "Amount")) ?? 0));

                // BR-S/BR-Z/BR-E/BR-AE/BR-IC/BR-G/BR-O-08: základ dane kategórie v rozpise sa rovná súčtu
                // riadkov tejto kategórie (vrátane zliav a prirážok na úrovni dokladu).
                if (taxable.Value != classifiedLines)
                {
                    Add($"BR-{ruleSuffix}-08", $"Základ dane kategórie {code} {percent} % ({UblCodes.Amount(taxable.Value)}) sa nerovná súčtu riadkov tejto kategórie ({UblCodes.Amount(classifiedLines)}).");
                }
            }

            // taxCategory is not null here because code was read from it. Either a reason text or
            // a reason code is enough.
            var hasExemptionReason = Text(taxCategory!.Element(UblCodes.Cbc + "TaxExemptionReason")) is not null
                || Text(taxCategory.Element(UblCodes.Cbc + "TaxExemptionReasonCode")) is not null;

            // BR-E/BR-AE/BR-IC/BR-G/BR-O-10 exempt & reverse charge; BR-S/BR-Z-10 nesmú niesť dôvod.
            if (code is "E" or "AE" or "K" or "G" or "O" && !hasExemptionReason)
            {
                Add($"BR-{ruleSuffix}-10", $"Kategória DPH {code} musí niesť dôvod oslobodenia (BT-120 alebo BT-121).");
            }

            // S and Z must carry no exemption reason at all.
            if ((code == "S" || code == "Z") && hasExemptionReason)
            {
                Add($"BR-{ruleSuffix}-10", $"Kategória DPH {code} nesmie niesť dôvod oslobodenia.");
            }
        }

        // BR-X-01: každá kategória DPH z riadkov má svoj rozpis DPH.
        foreach (var missing in lineCategories
            .Select(x => (x.Code, x.Percent))
            .Distinct()
            .Where(x => !subtotalCategories.Contains(x)))
        {
            Add($"BR-{(missing.Item1 == "K" ? "IC" : missing.Item1)}-01", $"Kategória DPH {missing.Item1} {missing.Item2} % z riadkov chýba v rozpise DPH.");
        }

        if (taxTotalAmount.HasValue)
        {
            // Sums the breakdown tax across all TaxTotals, with missing values as 0, and compares
            // exactly.
            if (taxTotalAmount.Value != subtotalElements.Sum(s => Number(s.Element(UblCodes.Cbc + "TaxAmount")) ?? 0))
            {
                Add("BR-CO-14", "Suma DPH (BT-110) sa nerovná súčtu daní z rozpisu (BT-117).");
            }
        }

        // BR-CO-15 a BR-CO-16.
        if (netSum.HasValue)
        {
            if (grossSum.HasValue)
            {
                if (taxTotalAmount.HasValue)
                {
                    // Rounded half away from zero to two places. This mismatch is reported under
                    // the same code as the missing tax total above.
                    if (grossSum.Value != Math.Round(netSum.Value + taxTotalAmount.Value, 2, MidpointRounding.AwayFromZero))
                    {
                        Add("BR-CO-15", "Suma s DPH (BT-112) sa nerovná sume bez DPH + DPH.");
                    }
                }
            }
        }

        // Both values default to 0 when they are missing.
        var prepaid = Number(monetary?.Element(UblCodes.Cbc + "PrepaidAmount")) ?? 0;
        var rounding = Number(monetary?.Element(UblCodes.Cbc + "PayableRoundingAmount")) ?? 0;
        if (grossSum.HasValue)
        {
            if (payable.HasValue)
            {
                // Example: gross 121.00 with 20.00 prepaid and rounding 0.01 requires a payable
                // amount of 101.01.
                if (Math.Round(payable.Value - rounding, 2, MidpointRounding.AwayFromZero) != Math.Round(grossSum.Value - prepaid, 2, MidpointRounding.AwayFromZero))
                {
                    Add("BR-CO-16", "Suma na úhradu (BT-115) sa nerovná sume s DPH − zaplatené + zaokrúhlenie.");
                }
            }
        }

        // A set of codes, so each category counts once whether it comes from lines or breakdowns.
        var usedCategories = subtotalCategories.Select(x => x.Code)
            .Concat(lineCategories.Select(x => x.Code))
            .ToHashSet();

        // BR-S-02..BR-Z-02: pri tejto kategórii musí predávajúci alebo jeho daňový
        // zástupca niesť IČ DPH.
        foreach (var code in usedCategories.Where(c => c is "S" or "E" or "AE" or "K" or "G" or "Z"))
        {
            // Any one of these is enough: a VAT id, a CompanyID in any PartyTaxScheme, or a
            // TaxRepresentativeParty element. The violation is reported once for each category
            // that needs it.
            if (sellerVat is null && !sellerRepresentative
                && root.Element(UblCodes.Cac + "TaxRepresentativeParty") is null)
            {
                Add($"BR-{(code == "K" ? "IC" : code)}-02", $"Kategória DPH {code} vyžaduje IČ DPH predávajúceho.");
            }
        }

        // BR-AE-02: pri prenesení daňovej povinnosti IČ DPH alebo IČO kupujúceho.
        if (usedCategories.Contains("AE") && buyerVat is null
            && LegalCompanyId(buyer) is null)
        {
            Add("BR-AE-02", "Prenesenie daňovej povinnosti vyžaduje IČ DPH alebo IČO kupujúceho.");
        }

        // BR-IC-02 a BR-IC-11/12 viažu IČ DPH kupujúceho a dátum dodania aj štát určenia.
        if (usedCategories.Contains("K"))
        {
            if (buyerVat is null)
            {
                Add("BR-IC-02", "Dodanie do iného členského štátu vyžaduje IČ DPH kupujúceho.");
            }

            var delivery = root.Element(UblCodes.Cac + "Delivery");
            // Any InvoicePeriod element is enough, even an empty one.
            if (Text(delivery?.Element(UblCodes.Cbc + "ActualDeliveryDate")) is null && root.Element(UblCodes.Cac + "InvoicePeriod") is null)
            {
                Add("BR-IC-11", "Dodanie do iného členského štátu vyžaduje dátum dodania alebo fakturačné obdobie.");
            }

            // The destination country is read only from the first Delivery element.
            if (Text(delivery?.Element(UblCodes.Cac + "DeliveryLocation")?.Element(UblCodes.Cac + "Address")?.Element(UblCodes.Cac + "Country")?.Element(UblCodes.Cbc + "IdentificationCode")) is null)
            {
                Add("BR-IC-12", "Dodanie do iného členského štátu vyžaduje štát určenia.");
            }
        }

        // BR-O-02/BR-O-11: nesmie mať IČ DPH a nesmie byť zmiešané s inou kategóriou.
        if (usedCategories.Contains("O"))
        {
            // Either party's VAT id violates the rule.
            if (sellerVat is not null || buyerVat is not null)
            {
                Add("BR-O-02", "Doklad mimo predmetu dane nesmie niesť IČ DPH predávajúceho ani kupujúceho.");
            }

            // The set holds each code once, so any second code, from lines or breakdowns, means
            // mixing.
            if (usedCategories.Count > 1)
            {
                Add("BR-O-11", "Kategóriu DPH O nemožno kombinovať s inou kategóriou.");
            }
        }

        // BR-CO-25: kladná suma na úhradu vyžaduje dátum splatnosti alebo platobné podmienky.
        var hasDueDate = Text(root.Element(UblCodes.Cbc + "DueDate")) is not null
            || root.Elements(UblCodes.Cac + "PaymentMeans").Any(m => Text(m.Element(UblCodes.Cbc + "PaymentDueDate")) is not null);
        // A lifted comparison: when payable is missing, payable > 0 is false and nothing is
        // reported.
        if (payable > 0 && !hasDueDate
            && Text(root.Element(UblCodes.Cac + "PaymentTerms")?.Element(UblCodes.Cbc + "Note")) is null)
        {
            Add("BR-CO-25", "Kladná suma na úhradu vyžaduje dátum splatnosti (BT-9) alebo platobné podmienky (BT-20).");
        }

        // BR-49/BR-61: platobné pokyny aj so spôsobom platby, IBAN pri prevode.
        foreach (var means in root.Elements(UblCodes.Cac + "PaymentMeans"))
        {
            // Each PaymentMeans element is checked on its own.
            var code = Text(means.Element(UblCodes.Cbc + "PaymentMeansCode"));
            if (code is null)
            {
                Add("BR-49", "Platobné pokyny nemajú kód spôsobu platby (BT-81).");
            }

            // Codes 30 and 58 are credit transfers, so they need a payee account ID.
            if (code is "30" or "58"
                && Text(means.Element(UblCodes.Cac + "PayeeFinancialAccount")?.Element(UblCodes.Cbc + "ID")) is null)
            {
                Add("BR-61", "Platba prevodom vyžaduje číslo účtu (BT-84).");
            }
        }

        // Menové atribúty a presnosť súm. Suma DPH v účtovnej mene nesie menu DPH.
        foreach (var element in root.Descendants().Where(e => e.Attribute("currencyID") is not null))
        {
            // Only a TaxAmount directly in a root-level TaxTotal without breakdown should carry
            // the tax currency, and only when a tax currency is set. Every other amount should
            // carry the document currency.
            var expected = element.Name == UblCodes.Cbc + "TaxAmount"
                && element.Parent?.Name == UblCodes.Cac + "TaxTotal"
                && element.Parent.Parent == root
                && !element.Parent.Elements(UblCodes.Cac + "TaxSubtotal").Any()
                && taxCurrency is not null
                    ? taxCurrency
                    : currency;
            // Case-sensitive. When the document currency is missing, every amount with a
            // currencyID is reported here.
            if (element.Attribute("currencyID")!.Value != expected)
            {
                Add("PEPPOL-EN16931-R051", $"Mena sumy {element.Name.LocalName} sa líši od meny faktúry.");
            }

            // Sumy majú najviac 2 desatinné miesta, ceny sú výnimkou.
            var hasPriceScale = element.Name == UblCodes.Cbc + "PriceAmount"
                || element.Parent?.Parent?.Name == UblCodes.Cac + "Price";
            var text = element.Value.Trim();
            // Counts the characters after the first dot, so 1.234 and 1.230 are both reported.
            if (!hasPriceScale && text.Contains('.') && text.Length - text.IndexOf('.') - 1 > 2)
            {
                Add("BR-DEC", $"Suma {element.Name.LocalName} má viac ako 2 desatinné miesta.");
            }
        }

        return v;

        // Captures v, so every call above appends to the returned list.
        void Add(string rule, string message) => v.Add(new UblViolation(rule, message));
    }

    /// <summary>
    /// Returns null for a missing, empty or whitespace element, and the trimmed text otherwise.
    /// </summary>
    internal static string? Text(XElement? e) =>
        string.IsNullOrWhiteSpace(e?.Value) ? null : e.Value.Trim();

    /// <summary>
    /// Allows only a sign and a decimal point in invariant culture, so 1,000.00 and 1e3 give null.
    /// Surrounding whitespace is trimmed first, and null input also gives null.
    /// </summary>
    internal static decimal? Number(XElement? e) =>
        decimal.TryParse(e?.Value.Trim(), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var n)
            ? n : null;

    /// <summary>
    /// Requires exactly four-digit year, two-digit month and two-digit day. A single-digit month or
    /// day fails, and so does null.
    /// </summary>
    internal static bool IsDate(string? s) =>
        DateOnly.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    /// <summary>IČ DPH v prvku PartyTaxScheme/TaxScheme/ID s obsahom VAT.</summary>
    internal static string? VatId(XElement? party) =>
        party?.Elements(UblCodes.Cac + "PartyTaxScheme")
            .FirstOrDefault(t => string.Equals(
                t.Element(UblCodes.Cac + "TaxScheme")?.Element(UblCodes.Cbc + "ID")?.Value.Trim(), "VAT", StringComparison.OrdinalIgnoreCase))
            ?.Element(UblCodes.Cbc + "CompanyID")?.Value.Trim();

    /// <summary>
    ///     IČO strany (BT-30) z PartyLegalEntity.
    /// </summary>
    internal static string? LegalCompanyId(XElement? party) =>
        party?.Element(UblCodes.Cac + "PartyLegalEntity")?.Element(UblCodes.Cbc + "CompanyID")?.Value.Trim();

    /// <summary>
    /// Appends to the caller's list. For a null party only the name, address and endpoint rules
    /// fire. Codes differ by role.
    /// </summary>
    private static void CheckParty(
        List<UblViolation> v, XElement? party, bool isSeller)
    {
        // Inserted into every message of this method.
        var who = isSeller ? "predávajúceho" : "kupujúceho";
        void Add(string rule, string message) => v.Add(new UblViolation(rule, message));

        // The name is read only from PartyLegalEntity/RegistrationName.
        if (Text(party?.Element(UblCodes.Cac + "PartyLegalEntity")?.Element(UblCodes.Cbc + "RegistrationName")) is null)
        {
            Add(isSeller ? "BR-06" : "BR-07", $"Chýba názov {who}.");
        }

        var address = party?.Element(UblCodes.Cac + "PostalAddress");
        if (address is null)
        {
            Add(isSeller ? "BR-08" : "BR-10", $"Chýba poštová adresa {who}.");
        }
        else if (Text(address.Element(UblCodes.Cac + "Country")?.Element(UblCodes.Cbc + "IdentificationCode")) is not { Length: 2 })
        {
            Add(isSeller ? "BR-09" : "BR-11", $"Chýba kód štátu {who}.");
        }

        // BT-34/BT-49 EndpointID so schémou z číselníka EAS.
        var endpoint = party?.Element(UblCodes.Cbc + "EndpointID");
        // Taken without trimming, unlike the endpoint value itself.
        var scheme = endpoint?.Attribute("schemeID")?.Value;
        // Only the first failing step of missing address, missing scheme or unknown scheme is
        // reported.
        if (Text(endpoint) is null)
        {
            Add(isSeller ? "PEPPOL-EN16931-R020" : "PEPPOL-EN16931-R010", $"Chýba elektronická adresa {who}.");
        }
        else if (scheme is not { Length: > 0 })
        {
            Add(isSeller ? "BR-62" : "BR-63", $"Elektronická adresa {who} nemá schému.");
        }
        else if (!PeppolIds.Schemes.Contains(scheme))
        {
            Add("BR-CL-25", $"Schéma elektronickej adresy {scheme} nie je v číselníku EAS.");
        }

        // The VAT id must be longer than two characters and start with two ASCII uppercase
        // letters. SK123 passes, while sk123 and SK fail.
        if (VatId(party) is { } vatId
            && (vatId is not { Length: > 2 } || !char.IsAsciiLetterUpper(vatId[0]) || !char.IsAsciiLetterUpper(vatId[1])))
        {
            Add("BR-CO-09", $"IČ DPH {who} nemá predponu štátu.");
        }
    }
}
