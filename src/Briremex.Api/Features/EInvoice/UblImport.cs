/*
 * Turns a received UBL invoice or credit note into a draft received document and reports doubtful
 * data as warnings instead of failing. ImportAsync rejects a file whose SHA-256 hash matches a
 * stored payload, parses it without DTD or external resolution, reads the header and lines into
 * DocumentItemDto values, and checks the exchange rate and the buyer. Then, inside a transaction
 * unless one is already open, it finds or creates the supplier through SupplierAsync, creates the
 * document through DocumentService.CreateAsync, links any credited invoice, compares totals and
 * stores the original bytes. Structural problems such as bad XML, a wrong root, a missing issue
 * date, no lines or no supplier name throw with InvalidCode.
 */
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;
using static Briremex.Api.Features.EInvoice.UblCodes;

namespace Briremex.Api.Features.EInvoice;

/// <summary>
/// Načítanie prijatej e-faktúry – UBL 2.1 Invoice alebo CreditNote (Peppol BIS Billing 3.0) – ako
/// <b>návrhu</b> došlej faktúry alebo došlého dobropisu na kontrolu. Dodávateľ sa nájde podľa Peppol
/// identifikátora, IČO, IČ DPH alebo DIČ, inak sa založí. Pôvodný súbor sa uloží k dokladu; ten istý
/// súbor (rovnaký odtlačok SHA-256) sa druhýkrát nenačíta (409 einvoice_duplicate). Všetko, čo treba
/// po načítaní skontrolovať, sa vráti zoznamom upozornení.
/// </summary>
public static class UblImport
{
    /// <summary>
    /// These codes travel with the error, so a caller can tell an unreadable file from one that was
    /// already imported.
    /// </summary>
    public const string InvalidCode = "einvoice_invalid";
    public const string DuplicateCode = "einvoice_duplicate";

    public static async Task<UblImportResult> ImportAsync(
        AppDbContext db, ICompanyContext cc, DocumentService svc, byte[] bytes, string fileName)
    {
        var companyId = cc.RequireCompany();

        // Ten istý súbor sa pozná podľa odtlačku obsahu.
        var sha = Convert.ToHexStringLower(SHA256.HashData(bytes));
        // The hash covers the exact bytes, so the same invoice saved with different formatting
        // counts as a new file. The join yields the number of the document the earlier payload
        // belongs to.
        var earlier = await db.Set<EInvoicePayload>().Where(p => p.Sha256 == sha)
            .Join(db.Documents, p => p.DocumentId, d => d.Id, (p, d) => d.Number)
            .FirstOrDefaultAsync();
        if (earlier != null)
            throw ApiException.Conflict($"Táto e-faktúra už bola načítaná – doklad {earlier}.", DuplicateCode);

        // Load returns null for malformed XML and for any file carrying a DTD, and both end here.
        var xml = Load(bytes)
            ?? throw ApiException.BadRequest("Súbor nie je platný XML dokument.", InvalidCode);
        var isCreditNote = UblRules.IsCreditNote(xml);
        if (!isCreditNote && !UblRules.IsInvoice(xml))
            throw ApiException.BadRequest("Súbor nie je e-faktúra UBL 2.1 – koreňový prvok musí byť Invoice alebo CreditNote.", InvalidCode);
        var root = xml.Root!;
        var type = isCreditNote ? DocumentType.ReceivedCreditNote : DocumentType.ReceivedInvoice;

        // Porušenia pravidiel normy doklad nezastavia – je to návrh na kontrolu.
        var warnings = UblRules.Check(xml).Select(v => $"pravidlo e-faktúry {v.Rule}: {v.Message}").ToList();

        // ----- hlavička -----
        var supplierNumber = Cut(UblRules.Text(root.Element(Cbc + "ID")), 100);
        // The issue date is the only mandatory date; the tax date falls back to it when
        // TaxPointDate is absent.
        var issueDate = DateOf(root.Element(Cbc + "IssueDate"))
            ?? throw ApiException.BadRequest("E-faktúra nemá platný dátum vyhotovenia (BT-2).", InvalidCode);
        var taxDate = DateOf(root.Element(Cbc + "TaxPointDate")) ?? issueDate;
        var deliveryDate = DateOf(root.Element(Cac + "Delivery")?.Element(Cbc + "ActualDeliveryDate"));
        var means = root.Elements(Cac + "PaymentMeans").ToList();
        // The header DueDate wins; otherwise the first PaymentMeans that has a valid
        // PaymentDueDate supplies it.
        var dueDate = DateOf(root.Element(Cbc + "DueDate"))
            ?? means.Select(m => DateOf(m.Element(Cbc + "PaymentDueDate"))).FirstOrDefault(x => x != null);
        // A lifted comparison with a null due date is false, so a missing due date raises no
        // warning; only an earlier date is dropped.
        if (dueDate < issueDate)
        {
            warnings.Add($"Splatnosť {dueDate:d. M. yyyy} je pred dátumom vyhotovenia – návrh ju neprevzal, doplňte ju.");
            dueDate = null;
        }
        // A missing currency code defaults to EUR, and the code is upper-cased so the EUR test
        // below matches.
        var currency = UblRules.Text(root.Element(Cbc + "DocumentCurrencyCode"))?.ToUpperInvariant() ?? "EUR";
        // BuyerReference stands in for the order number when there is no OrderReference.
        var orderNumber = UblRules.Text(root.Element(Cac + "OrderReference")?.Element(Cbc + "ID"))
            ?? UblRules.Text(root.Element(Cbc + "BuyerReference"));
        var contractNumber = UblRules.Text(root.Element(Cac + "ContractDocumentReference")?.Element(Cbc + "ID"));
        // All notes are joined with spaces; no notes give an empty string, which becomes null on
        // the input.
        var note = string.Join(" ", root.Elements(Cbc + "Note").Select(UblRules.Text).Where(n => n != null));
        var paymentCode = UblRules.Text(means.FirstOrDefault()?.Element(Cbc + "PaymentMeansCode"));
        var paymentId = means.Select(m => UblRules.Text(m.Element(Cbc + "PaymentID"))).FirstOrDefault(x => x != null);
        // The variable symbol is the digits of the first PaymentID, kept only for one to ten
        // digits. For example, "INV/12345" gives "12345", while eleven digits give null.
        var variableSymbol = Digits(paymentId) is { Length: <= 10 } vs ? vs : null;
        // The first payee account found gives the IBAN, with spaces removed and letters
        // upper-cased.
        var iban = means.Select(m => UblRules.Text(m.Element(Cac + "PayeeFinancialAccount")?.Element(Cbc + "ID")))
            .FirstOrDefault(x => x != null)?.Replace(" ", "").ToUpperInvariant();
        var bic = means.Select(m => UblRules.Text(m.Element(Cac + "PayeeFinancialAccount")
            ?.Element(Cac + "FinancialInstitutionBranch")?.Element(Cbc + "ID"))).FirstOrDefault(x => x != null);
        var creditedNumber = isCreditNote
            ? UblRules.Text(root.Element(Cac + "BillingReference")?.Element(Cac + "InvoiceDocumentReference")?.Element(Cbc + "ID"))
            : null;

        // ----- položky -----
        var allRates = await VatRates.AllAsync(db);
        var items = new List<DocumentItemDto>();
        // Category O forces 0 % and a missing percent counts as 0 %. The code must be valid at the
        // tax date; an unknown rate warns and falls back to the zero rate, and a missing zero rate
        // aborts the import.
        string RateCode(string? category, decimal? percent, string where)
        {
            var pct = category == "O" ? 0m : percent ?? 0m;
            if (VatRates.CodeFor(allRates, pct, taxDate) is { } code) return code;
            warnings.Add($"{where}: sadzba DPH {Number(pct)} % nie je v číselníku sadzieb DPH – položka je bez DPH, skontrolujte ju.");
            return VatRates.CodeFor(allRates, 0m, taxDate)
                ?? throw ApiException.BadRequest("V číselníku sadzieb DPH chýba nulová sadzba – e-faktúru nemožno načítať.", InvalidCode);
        }
        // A missing category raises no warning; any category present other than S does.
        void NonStandard(string? category, string where)
        {
            if (category is not null and not "S")
                warnings.Add($"{where}: kategória DPH {category} (oslobodenie, prenesenie daňovej povinnosti alebo plnenie mimo predmetu dane) – skontrolujte typ sumy položky.");
        }

        // Invoices and credit notes name their lines and quantities differently, so the element
        // names depend on the root.
        var lineName = isCreditNote ? "CreditNoteLine" : "InvoiceLine";
        var quantityName = isCreditNote ? "CreditedQuantity" : "InvoicedQuantity";
        foreach (var line in root.Elements(Cac + lineName))
        {
            // A line without an ID is named by its position for the warnings.
            var id = UblRules.Text(line.Element(Cbc + "ID")) ?? (items.Count + 1).ToString();
            var where = $"riadok {id}";
            var item = line.Element(Cac + "Item");
            var name = UblRules.Text(item?.Element(Cbc + "Name"));
            // For example, name "Chair" with description "Chair, oak" keeps the description alone,
            // while description "Oak" becomes "Chair" and "Oak" on two lines.
            var description = UblRules.Text(item?.Element(Cbc + "Description"));
            // Export dáva do Description celý viacriadkový popis, ktorého prvý riadok je názov.
            var text = description is null ? name
                : name is null || description.StartsWith(name, StringComparison.Ordinal) ? description
                : name + "\n" + description;
            var quantityElement = line.Element(Cbc + quantityName);
            // A missing quantity counts as 1 and a missing line amount as 0.
            var quantity = UblRules.Number(quantityElement) ?? 1m;
            var lineNet = UblRules.Number(line.Element(Cbc + "LineExtensionAmount")) ?? 0m;
            var price = line.Element(Cac + "Price");
            // PriceAmount is the price per BaseQuantity. For example, 50.00 per 10 units gives a
            // unit price of 5.00; a missing or non-positive base counts as 1, and without a price
            // the line amount becomes the unit price.
            var baseQuantity = UblRules.Number(price?.Element(Cbc + "BaseQuantity")) is decimal bq && bq > 0 ? bq : 1m;
            var unitPrice = UblRules.Number(price?.Element(Cbc + "PriceAmount")) is { } pa ? pa / baseQuantity : lineNet;
            // Zero quantity would make the division below impossible, so the line becomes 1 unit
            // at the line amount.
            if (quantity == 0)
            {
                warnings.Add($"{where}: množstvo je 0 – položka je prevzatá ako 1 ks so sumou riadku.");
                (quantity, unitPrice) = (1m, lineNet);
            }
            // Zľavy a prirážky riadku nemá doklad kam zapísať – cena sa odvodí zo sumy riadku.
            if (Money.R2(quantity * unitPrice) != lineNet)
                unitPrice = Math.Round(lineNet / quantity, 6, MidpointRounding.AwayFromZero);
            // For example, quantity 3 and price 3.50 give 10.50 against a line amount of 10.00, so
            // the price becomes 3.333333, and 3 × 3.333333 rounds to 10.00 and passes. A warning
            // is raised only if even six decimals cannot reproduce the amount.
            if (Money.R2(quantity * unitPrice) != lineNet)
                warnings.Add($"{where}: suma riadku {Amount(lineNet)} sa nedá vyjadriť cenou za jednotku – skontrolujte položku.");

            // The VAT category comes from the item's classified tax category; the line discount is
            // always 0 because the price already absorbs it.
            var category = item?.Element(Cac + "ClassifiedTaxCategory");
            var categoryCode = UblRules.Text(category?.Element(Cbc + "ID"));
            NonStandard(categoryCode, where);
            items.Add(new DocumentItemDto(null, items.Count + 1, text ?? "Položka", quantity,
                UnitText(quantityElement?.Attribute("unitCode")?.Value), unitPrice,
                RateCode(categoryCode, UblRules.Number(category?.Element(Cbc + "Percent")), where), 0m,
                null!, null, null, null));
        }

        // Zľavy a prirážky na úrovni dokladu sa prevezmú ako samostatné položky.
        foreach (var ac in root.Elements(Cac + "AllowanceCharge"))
        {
            // Only the text "true" marks a charge; anything else is an allowance and goes in as a
            // negative price. Zero amounts add no line.
            var charge = ac.Element(Cbc + "ChargeIndicator")?.Value.Trim() == "true";
            var amount = UblRules.Number(ac.Element(Cbc + "Amount")) ?? 0m;
            if (amount == 0) continue;
            var where = charge ? "prirážka dokladu" : "zľava dokladu";
            var category = ac.Element(Cac + "TaxCategory");
            var categoryCode = UblRules.Text(category?.Element(Cbc + "ID"));
            NonStandard(categoryCode, where);
            items.Add(new DocumentItemDto(null, items.Count + 1,
                UblRules.Text(ac.Element(Cbc + "AllowanceChargeReason")) ?? (charge ? "Prirážka" : "Zľava"),
                1m, "ks", charge ? amount : -amount,
                RateCode(categoryCode, UblRules.Number(category?.Element(Cbc + "Percent")), where), 0m,
                null!, null, null, null));
        }
        // The count includes document-level allowances and charges, so a file with only those
        // still passes.
        if (items.Count == 0)
            throw ApiException.BadRequest("E-faktúra nemá žiadny riadok.", InvalidCode);

        var monetary = root.Element(Cac + "LegalMonetaryTotal");
        // A prepaid amount is only reported; no deduction line is created for it.
        if (UblRules.Number(monetary?.Element(Cbc + "PrepaidAmount")) is decimal prepaid && prepaid > 0)
            warnings.Add($"E-faktúra uvádza už zaplatenú sumu {Amount(prepaid)} {currency} – odpočet preddavku doplňte na doklade.");

        // ----- kurz -----
        decimal? exchangeRate = null;
        if (currency != "EUR")
        {
            // Kurz ECB zo dňa predchádzajúceho dňu dodania, inak suma DPH v eurách z e-faktúry (BT-111).
            var ecb = await ExchangeRateEndpoints.LatestAsync(db, currency, taxDate.AddDays(-1));
            // docVat is the first TaxTotal that has subtotals, in document currency; eurVat is a
            // TaxTotal stated in EUR.
            var docVat = UblRules.Number(root.Elements(Cac + "TaxTotal")
                .FirstOrDefault(t => t.Elements(Cac + "TaxSubtotal").Any())?.Element(Cbc + "TaxAmount"));
            var eurVat = UblRules.Number(root.Elements(Cac + "TaxTotal")
                .FirstOrDefault(t => t.Element(Cbc + "TaxAmount")?.Attribute("currencyID")?.Value == "EUR")?.Element(Cbc + "TaxAmount"));
            // The stored ECB rate is preferred. Otherwise the ratio of the two VAT amounts is
            // used, for example 2 500 / 100 = 25.0000, and it needs both amounts to be non-zero.
            if (ecb is { Rate: > 0 })
                exchangeRate = ecb.Rate;
            else if (docVat is { } dv && eurVat is { } ev && dv != 0 && ev != 0)
                exchangeRate = Math.Round(dv / ev, 4, MidpointRounding.AwayFromZero);
            if (exchangeRate is null)
                warnings.Add($"Kurz meny {currency} k {taxDate.AddDays(-1):d. M. yyyy} nie je v kurzovom lístku – doplňte kurz dokladu.");
        }

        // ----- odberateľ: má to byť naša firma -----
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId)
            ?? throw ApiException.NotFound("Firma");
        // A missing buyer party raises no warning; IsOtherCompany decides when one is present.
        var buyer = root.Element(Cac + "AccountingCustomerParty")?.Element(Cac + "Party");
        if (buyer is not null && IsOtherCompany(buyer, company))
            warnings.Add($"Odberateľ e-faktúry „{PartyName(buyer)}“ nie je táto firma – skontrolujte, komu je faktúra určená.");

        // A transaction is started only when none is already open. Disposing an uncommitted one
        // rolls back the supplier and document if anything below throws; with an outer
        // transaction, the caller decides.
        await using IDbContextTransaction? tx = db.Database.CurrentTransaction == null
            ? await db.Database.BeginTransactionAsync()
            : null;

        // ----- dodávateľ -----
        var seller = root.Element(Cac + "AccountingSupplierParty")?.Element(Cac + "Party");
        var supplierPeppolId = EndpointOf(seller);
        var (partner, partnerCreated) = await SupplierAsync(db, companyId, seller, supplierPeppolId, iban, bic, issueDate, dueDate);
        // Only an existing supplier can already have documents, so the duplicate check is skipped
        // for a new one and only warns.
        if (!partnerCreated && supplierNumber is not null
            && await db.Documents.AnyAsync(x => x.Type == type && x.PartnerId == partner.Id
                && x.ExternalNumber == supplierNumber && x.Status != DocumentStatus.Cancelled))
            warnings.Add($"Doklad dodávateľa č. {supplierNumber} od {partner.Name} už je zaevidovaný – skontrolujte, či nejde o duplicitu.");

        // The number is passed as null, so CreateAsync assigns it; the received date is today and
        // the supplier's own number goes to ExternalNumber.
        var input = new DocumentInput(type, null!, partner.Id, issueDate, dueDate, taxDate, deliveryDate,
            currency, exchangeRate, variableSymbol, null, null, Cut(orderNumber, 100), note.Length == 0 ? null : note,
            null, null, PaymentMethodOf(paymentCode), items,
            ContractNumber: contractNumber, ReceivedDate: Dates.Today(), ExternalNumber: supplierNumber, SupplierIban: iban);
        // CreateAsync saves within the open transaction, and that save also writes a supplier
        // newly added by SupplierAsync to the same context.
        var doc = await svc.CreateAsync(input);

        // Dobropis: číslo opravovanej faktúry dodávateľa a väzba na jej došlú faktúru, ak je zaevidovaná.
        if (isCreditNote)
        {
            if (creditedNumber is null)
                warnings.Add("Dobropis neuvádza číslo opravovanej faktúry (BT-25).");
            else
            {
                // The credited number and link are set on the already saved document and written
                // by the SaveChanges below.
                doc.CreditedDocumentNumber = creditedNumber;
                doc.CreditedDocumentId = await db.Documents
                    .Where(x => x.Type == DocumentType.ReceivedInvoice && x.PartnerId == partner.Id
                        && x.ExternalNumber == creditedNumber && x.Status != DocumentStatus.Cancelled)
                    .Select(x => (Guid?)x.Id).FirstOrDefaultAsync();
                if (doc.CreditedDocumentId is null)
                    warnings.Add($"Opravovaná faktúra dodávateľa č. {creditedNumber} nie je zaevidovaná ako došlá faktúra.");
            }
        }

        // Súčty návrhu sa porovnajú so súčtami e-faktúry.
        var net = UblRules.Number(monetary?.Element(Cbc + "TaxExclusiveAmount"));
        // Net and VAT are compared separately, and either mismatch raises a warning; a total
        // missing from the file skips its comparison.
        var vat = UblRules.Number(root.Elements(Cac + "TaxTotal")
            .FirstOrDefault(t => t.Elements(Cac + "TaxSubtotal").Any())?.Element(Cbc + "TaxAmount"));
        if ((net is { } n && n != doc.TotalNet) || (vat is { } v && v != doc.TotalVat))
            warnings.Add($"Súčty návrhu (základ {Amount(doc.TotalNet)}, DPH {Amount(doc.TotalVat)}) sa líšia od e-faktúry " +
                $"(základ {Amount(net ?? 0)}, DPH {Amount(vat ?? 0)}) – skontrolujte položky a sadzby DPH.");

        // Only the file name part is kept, cut to 260 characters; an empty name falls back to a
        // name from the root type.
        db.Set<EInvoicePayload>().Add(new EInvoicePayload
        {
            CompanyId = companyId,
            DocumentId = doc.Id,
            FileName = Cut(Path.GetFileName(fileName), 260) is { Length: > 0 } f ? f : (isCreditNote ? "CreditNote.xml" : "Invoice.xml"),
            RootElement = root.Name.LocalName,
            SupplierDocumentNumber = supplierNumber,
            SupplierPeppolId = Cut(supplierPeppolId, 60),
            Sha256 = sha,
            Content = bytes,
            CreatedAt = DateTime.UtcNow,
        });
        // This SaveChanges writes the payload and the credit-note link before the commit.
        await db.SaveChangesAsync();
        if (tx is not null) await tx.CommitAsync();

        return new UblImportResult(doc.Id, doc.Number, doc.Type, supplierNumber, partner.Id, partner.Name, partnerCreated,
            doc.TotalNet, doc.TotalVat, doc.TotalGross, doc.Currency, warnings);
    }

    /// <summary>Dodávateľ podľa Peppol identifikátora, IČO, IČ DPH alebo DIČ (v tomto poradí); ak nie je, založí sa.</summary>
    private static async Task<(Partner Partner, bool Created)> SupplierAsync(AppDbContext db, Guid companyId,
        XElement? seller, string? peppolId, string? iban, string? bic, DateOnly issueDate, DateOnly? dueDate)
    {
        // The VAT ID is normalised by removing spaces and upper-casing, so it can be compared with
        // the stored IcDph.
        var vatId = UblRules.VatId(seller)?.Replace(" ", "").ToUpperInvariant();
        var legalId = Digits(UblRules.LegalCompanyId(seller));
        // An IČO is accepted only when the legal id contains exactly eight digits.
        var ico = legalId is { Length: 8 } ? legalId : null;
        // The DIČ comes from a Peppol id in the SK scheme, or else from a twelve-character VAT ID
        // of SK followed by ten characters that IsSkDic accepts.
        var dic = peppolId is not null && PeppolIds.Parse(peppolId) is { Scheme: PeppolIds.SkScheme } sk ? sk.Value
            : vatId is { Length: 12 } && vatId.StartsWith("SK") && PeppolIds.IsSkDic(vatId[2..]) ? vatId[2..]
            : null;

        // One query fetches every partner that matches any identifier; the priority order is
        // applied in memory below.
        var candidates = await db.Partners
            .Where(p => (peppolId != null && p.PeppolId == peppolId) || (ico != null && p.Ico == ico)
                || (vatId != null && p.IcDph == vatId) || (dic != null && p.Dic == dic))
            .ToListAsync();
        // The first identifier in the order Peppol id, IČO, VAT ID and DIČ that finds a match
        // wins, and within it active partners are preferred to inactive ones.
        var found = candidates.OrderByDescending(p => p.IsActive)
            .FirstOrDefault(p => peppolId != null && p.PeppolId == peppolId)
            ?? candidates.OrderByDescending(p => p.IsActive).FirstOrDefault(p => ico != null && p.Ico == ico)
            ?? candidates.OrderByDescending(p => p.IsActive).FirstOrDefault(p => vatId != null && p.IcDph == vatId)
            ?? candidates.OrderByDescending(p => p.IsActive).FirstOrDefault(p => dic != null && p.Dic == dic);
        if (found is not null) return (found, false);

        // A new supplier needs a name; the registration name is preferred to the trade name.
        var name = PartyName(seller)
            ?? throw ApiException.BadRequest("E-faktúra neuvádza názov dodávateľa (BT-27) – dodávateľa nemožno založiť.", InvalidCode);
        var address = seller?.Element(Cac + "PostalAddress");
        var contact = seller?.Element(Cac + "Contact");
        // Default due days are the gap between issue and due date, for example 30; without a due
        // date, or outside 1 to 365 days, the default is 14.
        var days = dueDate is { } due ? due.DayNumber - issueDate.DayNumber : -1;
        var partner = new Partner
        {
            CompanyId = companyId,
            Code = await PartnerEndpoints.NextCode(db),
            Name = name,
            Ico = ico, Dic = dic, IcDph = vatId,
            Street = UblRules.Text(address?.Element(Cbc + "StreetName")),
            City = UblRules.Text(address?.Element(Cbc + "CityName")),
            Zip = UblRules.Text(address?.Element(Cbc + "PostalZone")),
            Country = UblRules.Text(address?.Element(Cac + "Country")?.Element(Cbc + "IdentificationCode"))?.ToUpperInvariant() ?? "SK",
            Email = UblRules.Text(contact?.Element(Cbc + "ElectronicMail")),
            Phone = UblRules.Text(contact?.Element(Cbc + "Telephone")),
            Iban = iban, Bic = bic?.ToUpperInvariant(),
            PeppolId = peppolId is not null && PeppolIds.Parse(peppolId) is not null ? peppolId : null,
            IsVatPayer = vatId is not null,
            DefaultDueDays = days is > 0 and <= 365 ? days : 14,
            IsActive = true,
        };
        partner.SearchKey = SearchText.Key(partner.Code, partner.Name, partner.Ico, partner.IcDph, partner.City, partner.Email, partner.ShortName);
        // The partner is only added to the context and not saved here; the next SaveChanges on the
        // context writes it.
        db.Partners.Add(partner);
        return (partner, true);
    }

    /// <summary>Je odberateľ e-faktúry iná firma? Len ak nesie identifikátor a žiadny sa s firmou nezhoduje.</summary>
    private static bool IsOtherCompany(XElement buyer, Company company)
    {
        var endpoint = EndpointOf(buyer);
        var vatId = UblRules.VatId(buyer)?.Replace(" ", "").ToUpperInvariant();
        var ico = Digits(UblRules.LegalCompanyId(buyer));
        // A buyer with no identifier at all is not treated as a different company.
        if (endpoint is null && vatId is null && ico is null) return false;
        // The company's own address is compared with the buyer's in the same scheme:value form,
        // and VAT IDs and IČO are normalised on both sides.
        var own = PeppolIds.Effective(company.PeppolId, company.Country, company.Dic);
        return !((endpoint is not null && endpoint == own)
            || (vatId is not null && vatId == company.IcDph?.Replace(" ", "").ToUpperInvariant())
            || (ico is not null && ico == Digits(company.Ico)));
    }

    /// <summary>Elektronická adresa strany v tvare schéma:hodnota.</summary>
    private static string? EndpointOf(XElement? party)
    {
        var e = party?.Element(Cbc + "EndpointID");
        var value = UblRules.Text(e);
        var scheme = e?.Attribute("schemeID")?.Value.Trim();
        // Both the value and the schemeID are required; for example, scheme "0245" and value "123"
        // give "0245:123".
        return value is null || string.IsNullOrEmpty(scheme) ? null : $"{scheme}:{value}";
    }

    private static string? PartyName(XElement? party) =>
        UblRules.Text(party?.Element(Cac + "PartyLegalEntity")?.Element(Cbc + "RegistrationName"))
        ?? UblRules.Text(party?.Element(Cac + "PartyName")?.Element(Cbc + "Name"));

    /// <summary>XML bez DTD a bez načítania externých zdrojov.</summary>
    private static XDocument? Load(byte[] bytes)
    {
        try
        {
            using var stream = new MemoryStream(bytes);
            // Prohibiting the DTD and leaving the resolver null keeps parsing from fetching
            // anything outside the bytes.
            using var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            return XDocument.Load(reader);
        }
        catch (XmlException)
        {
            return null;
        }
    }

    /// <summary>
    /// Only the exact yyyy-MM-dd form is accepted; any other text gives null.
    /// </summary>
    private static DateOnly? DateOf(XElement? e) =>
        DateOnly.TryParseExact(UblRules.Text(e), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : null;

    /// <summary>
    /// Non-digits are stripped, and a string with no ASCII digits yields null rather than an empty
    /// string.
    /// </summary>
    private static string? Digits(string? s) =>
        s is null ? null : new string(s.Where(char.IsAsciiDigit).ToArray()) is { Length: > 0 } x ? x : null;

    /// <summary>
    /// Longer strings are cut to the first max characters.
    /// </summary>
    private static string? Cut(string? s, int max) => s is null ? null : s.Length <= max ? s : s[..max];
}
