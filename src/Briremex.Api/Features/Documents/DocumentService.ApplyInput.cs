/*
 * Copies a DocumentInput onto a Document and rebuilds everything derived from it: the partner
 * snapshot, due date, currency, payment and VAT-period flags, eKasa and Intrastat fields, the item
 * lines with their VAT and accounts, and finally the totals, cash rounding and search key. It
 * works through the `db` context and `company` that the rest of the partial class shares. The
 * order of steps matters. Validation and the open-period check run first. VAT rates are fixed by
 * the tax date before any line is priced. Advance deductions are checked before the old items are
 * cleared. Totals are computed only after every item exists.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Features.Reports;
using Briremex.Api.Features.Sync;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

/// <summary>Zakladanie a opravy dokladov: položky, súčty, účtovné pravidlá, rozpis DPH, preddavky, eKasa.</summary>
public partial class DocumentService
{
    private async Task ApplyAsync(Document d, DocumentInput input)
    {
        Validate(input);
        await EnsureOpenPeriodAsync(input.IssueDate);

        d.PartnerId = input.PartnerId;
        if (input.PartnerId is { } pid)
        {
            var p = await db.Partners.FindAsync(pid) ?? throw ApiException.NotFound("Partner");
            d.PartnerCode = p.Code;
            d.PartnerName = p.Name;
            d.PartnerIco = p.Ico;
            d.PartnerDic = p.Dic;
            d.PartnerIcDph = p.IcDph;
            d.PartnerStreet = p.Street;
            d.PartnerCity = p.City;
            d.PartnerZip = p.Zip;
            d.PartnerCountry = p.Country;
            // The partner's default due days apply only to invoices and proformas when no due date
            // is given. For example, an issue date on the 1st with DefaultDueDays 14 gives a due
            // date on the 15th.
            if (input.DueDate is null && d.Type is DocumentType.IssuedInvoice or DocumentType.IssuedProforma or DocumentType.ReceivedInvoice or DocumentType.ReceivedProforma)
                d.DueDate = input.IssueDate.AddDays(p.DefaultDueDays);
        }
        else
        {
            // Without a partner, these snapshot fields are reset so that a partner chosen earlier
            // does not linger on an edited document.
            d.PartnerCode = d.PartnerName = d.PartnerIco = d.PartnerDic = d.PartnerIcDph = d.PartnerStreet = d.PartnerCity = d.PartnerZip = null;
        }
        // Fallback for received documents when neither the input nor a partner default produced a
        // date. The cast to int? makes a missing company row yield null, which then becomes 14
        // days. A due date already stored from an earlier save is kept.
        if (input.DueDate is null && d.DueDate is null && d.Type is DocumentType.ReceivedInvoice or DocumentType.ReceivedProforma)
        {
            var due = await db.Companies.Where(c => c.Id == company.RequireCompany()).Select(c => (int?)c.ReceivedInvoiceDueDays).FirstOrDefaultAsync();
            d.DueDate = input.IssueDate.AddDays(due ?? 14);
        }

        d.IssueDate = input.IssueDate;
        d.TaxDate = input.TaxDate;
        d.DeliveryDate = input.DeliveryDate;
        // An explicit due date is applied last, so it overrides both defaults above.
        if (input.DueDate is not null) d.DueDate = input.DueDate;
        d.Currency = string.IsNullOrWhiteSpace(input.Currency) ? "EUR" : input.Currency.ToUpper();
        // A missing, zero or negative rate becomes 1.
        d.ExchangeRate = input.ExchangeRate is > 0 ? input.ExchangeRate.Value : 1m;
        d.VariableSymbol = N(input.VariableSymbol);
        d.ConstantSymbol = N(input.ConstantSymbol);
        d.SpecificSymbol = N(input.SpecificSymbol);
        d.OrderNumber = N(input.OrderNumber);
        d.Note = N(input.Note);
        d.TextAbove = N(input.TextAbove);
        d.TextBelow = N(input.TextBelow);
        d.PaymentMethod = input.PaymentMethod;
        // The register is cleared first and set again only for cash receipts and expenses that
        // name one. The register's currency then overrides the input currency, and the rate is
        // forced to 1 only for EUR.
        d.CashRegisterId = null;
        if (d.Type is DocumentType.CashReceipt or DocumentType.CashExpense && input.CashRegisterId is { } regId)
        {
            var reg = await db.CashRegisters.FindAsync(regId) ?? throw ApiException.BadRequest("Pokladnica neexistuje.");
            d.CashRegisterId = reg.Id;
            d.Currency = reg.Currency;
            if (d.Currency == "EUR") d.ExchangeRate = 1m;
        }
        d.DeliveryNoteNumber = N(input.DeliveryNoteNumber);
        d.ContractNumber = N(input.ContractNumber);
        d.Transport = N(input.Transport);
        d.VatOnPayment = input.VatOnPayment && d.Type == DocumentType.IssuedInvoice;
        d.ReceivedDate = IsReceivedSide(d.Type) ? input.ReceivedDate : null;
        // An explicit accounting date wins. Otherwise, a received document whose received date
        // differs from its tax date is booked on the received date, for example tax date 30th and
        // received 2nd gives the 2nd. In all other cases the value is null.
        d.AccountingDate = input.AccountingDate ?? (IsReceivedSide(d.Type) && input.ReceivedDate is { } rd && rd != input.TaxDate ? rd : null);
        d.ExternalNumber = N(input.ExternalNumber);
        // Spaces are removed and letters uppercased, so "sk12 34" becomes "SK1234". Issued
        // documents store null.
        d.SupplierIban = IsReceivedSide(d.Type) && !string.IsNullOrWhiteSpace(input.SupplierIban) ? input.SupplierIban.Replace(" ", "").ToUpperInvariant() : null;
        // A VAT apply date equal to the tax date is stored as null, so only a real shift is
        // recorded.
        d.VatApplyDate = input.VatApplyDate is { } vad && vad != input.TaxDate ? vad : null;
        d.VatNotApplied = input.VatNotApplied;
        // The error is keyed to vatApplyDate when that is set, otherwise to vatNotApplied.
        if (IsIssued(d.Type) && (d.VatApplyDate is not null || d.VatNotApplied))
            throw ApiException.Validation(new() { [d.VatApplyDate is not null ? "vatApplyDate" : "vatNotApplied"] = ["Na vydanom doklade nemožno DPH uplatniť v inom období ani ju neuplatniť – daňová povinnosť vzniká dňom dodania (§ 19 ods. 1 a 2 ZDPH) a priznáva sa za toto obdobie (§ 78 ZDPH); § 51 ods. 2 ZDPH dovoľuje odložiť len odpočítanie na došlom doklade."] });
        d.CustomsConfirmed = input.CustomsConfirmed;
        // Súhrnný záznam iba tam, kde ho typ dokladu dovoľuje.
        d.IsEkasaSummary = input.IsEkasaSummary && VatControlStatement.AllowsEkasaSummary(d.Type);
        await Ekasa.ApplyReceiptAsync(db, d, new EkasaReceiptInput(input.EkasaRegisterId, input.EkasaReceiptId, input.EkasaPaidBy, input.EkasaSentAt));
        // Intrastat fields are validated and kept only for types it applies to; other types have
        // them cleared so stale values cannot remain.
        if (Intrastat.AppliesTo(d.Type))
        {
            var iErrors = Intrastat.ValidateDocument(input.IntrastatTransactionKind, input.IntrastatDeliveryTerms, input.IntrastatTransportMode);
            if (iErrors.Count > 0) throw ApiException.Validation(iErrors);
            d.IntrastatTransactionKind = N(input.IntrastatTransactionKind);
            d.IntrastatDeliveryTerms = N(input.IntrastatDeliveryTerms)?.ToUpperInvariant();
            d.IntrastatTransportMode = input.IntrastatTransportMode;
            d.IntrastatExcluded = input.IntrastatExcluded;
        }
        else
        {
            d.IntrastatTransactionKind = null;
            d.IntrastatDeliveryTerms = null;
            d.IntrastatTransportMode = null;
            d.IntrastatExcluded = false;
        }
        // Zjednodušená faktúra (§ 74 ZDPH) len pri type dokladu, ktorý to dovoľuje.
        d.IsSimplifiedInvoice = SimplifiedInvoices.CanOverride(d.Type) ? input.IsSimplifiedInvoice : null;

        var allRates = await VatRates.AllAsync(db);
        // A rate code with no entry at the tax date is priced at 0 %.
        var rates = VatRates.At(allRates, input.TaxDate);   // sadzby sa viažu na dátum dodania, nie na dátum vystavenia
        decimal RateOf(DocumentItemDto i) => rates.GetValueOrDefault(i.VatRateCode)?.Rate ?? 0m;
        // May be null, in which case default revenue and expense accounts fall back to null.
        var rule = await db.PostingRules.FirstOrDefaultAsync(r => r.DocumentType == d.Type);
        // Stock items are loaded in one query, and the query is skipped entirely when no line
        // references stock.
        var stockIds = input.Items.Where(it => it.StockItemId is not null).Select(it => it.StockItemId!.Value).Distinct().ToList();
        var stockById = stockIds.Count == 0 ? new() : await db.StockItems.Where(x => stockIds.Contains(x.Id)).ToDictionaryAsync(x => x.Id);
        // Keyed by input item. A null entry means the default sum type is chosen per line later.
        var sumTypes = VatSumTypes.NormalizeItems(input.Items, d.Type, RateOf);
        VatSumTypes.RequireSkCustomerForA2(input.Items, sumTypes, d.PartnerIcDph);
        var customsByItem = SelfAssessment.NormalizeCustomsCodes(input.Items);
        var vatStatus = await VatPolicy.OfAsync(db, company.RequireCompany());
        // A non-payer's own issued document must carry no VAT. The check runs for new documents or
        // changed items. A credit note against a document that itself had VAT is exempt.
        if (!vatStatus.IsVatPayer && VatPolicy.IsOwnIssuedDocument(d.Type))
        {
            bool isNew = db.Entry(d).State is EntityState.Detached or EntityState.Added, exempt = false;
            if (d.Type == DocumentType.IssuedCreditNote && d.CreditedDocumentId is { } creditedId)
                exempt = await db.Documents.AnyAsync(x => x.Id == creditedId && x.TotalVat != 0);
            if ((isNew || ItemsChanged(d.Items, input.Items)) && !exempt) VatPolicy.RequireNoVatOnOwnDocument(vatStatus, d.Type, input.Items.Select(RateOf));
        }

        // Odpočet preddavku: položky s AdvanceDocumentId odkazujú na uhradené preddavky;
        // limit je uhradená suma mínus doteraz odpočítané.
        var advanceIds = input.Items.Where(i => i.AdvanceDocumentId is not null).Select(i => i.AdvanceDocumentId!.Value).Distinct().ToList();
        var advancesUsed = new List<Document>();
        if (advanceIds.Count > 0)
        {
            // Deductions are allowed only on final invoices. Issued invoices deduct issued
            // proformas and received invoices deduct received ones.
            if (d.Type is not (DocumentType.IssuedInvoice or DocumentType.ReceivedInvoice))
                throw ApiException.BadRequest("Preddavok možno odpočítať iba na faktúre (konečnej faktúre).");
            var wanted = IsIssued(d.Type) ? DocumentType.IssuedProforma : DocumentType.ReceivedProforma;
            var advances = await db.Documents.AsNoTracking().Where(x => advanceIds.Contains(x.Id) && x.Type == wanted && x.Status != DocumentStatus.Cancelled).ToListAsync();
            // The ids are distinct, so any missing, wrong-type or cancelled proforma makes the
            // counts differ.
            if (advances.Count != advanceIds.Count) throw ApiException.BadRequest("Odpočet preddavku odkazuje na neexistujúcu alebo stornovanú preddavkovú faktúru.");
            var deducted = await DeductedAmountsAsync(db, advanceIds, d.Id);
            foreach (var adv in advances)
            {
                var deductionLines = input.Items.Where(i => i.AdvanceDocumentId == adv.Id).Select(i => (i.Quantity, i.UnitPrice)).ToList();
                // Every line referencing this advance must have a negative unit price.
                if (deductionLines.Any(t => t.UnitPrice >= 0)) throw ApiException.BadRequest($"Odpočet preddavku č. {adv.Number} musí byť záporná položka.");
                if (adv.PaidAmount <= 0) throw ApiException.BadRequest($"Preddavková faktúra č. {adv.Number} nie je uhradená, nie je čo odpočítať.");
                // Example: paid 100.00 with 30.00 already deducted leaves 70.00. A deduction of
                // 70.01 still passes because of the 0.01 tolerance, while 70.02 is rejected.
                var remaining = Money.R2(adv.PaidAmount - deducted.GetValueOrDefault(adv.Id));
                var deducting = Money.R2(-deductionLines.Sum(t => t.Quantity * t.UnitPrice));
                if (deducting > remaining + 0.01m) throw ApiException.BadRequest($"Odpočet preddavku č. {adv.Number} ({deducting:0.00}) presahuje neodpočítanú uhradenú sumu ({remaining:0.00}).");
            }
            advancesUsed = advances;
        }

        // Items are rebuilt from scratch only after all the checks above, and renumbered 1, 2, 3…
        // in the input's LineNo order.
        d.Items.Clear();
        var line = 1;
        foreach (var it in input.Items.OrderBy(i => i.LineNo))
        {
            decimal rateP = RateOf(it);
            // Example: 2 × 10.00 with a 10 % discount gives net 18.00. At 20 % the VAT is 3.60 and
            // the gross 21.60.
            decimal net = Money.R2(it.Quantity * it.UnitPrice * (1 - it.DiscountPercent / 100));
            decimal vat = Money.R2(net * rateP / 100);
            var item = new DocumentItem
            {
                Id = DocumentCommand.NextId("DocumentItem"),
                DocumentId = d.Id,
                LineNo = line++,
                Description = it.Description.Trim(),
                Quantity = it.Quantity,
                Unit = string.IsNullOrWhiteSpace(it.Unit) ? "ks" : it.Unit,
                UnitPrice = it.UnitPrice,
                VatRateCode = it.VatRateCode,
                VatRate = rateP,
                DiscountPercent = it.DiscountPercent,
                AccountNumber = N(it.AccountNumber)
                    ?? (it.AdvanceDocumentId is not null ? AdvanceAccount(d.Type)
                        : !IsIssued(d.Type) && it.StockItemId is { } stId && stockById.TryGetValue(stId, out var si) && si.Kind != StockItemKind.Service
                            ? AcquisitionAccount(si)
                        : IsIssued(d.Type) ? rule?.DefaultRevenueAccount : rule?.DefaultExpenseAccount),
                StockItemId = it.StockItemId,
                AdvanceDocumentId = it.AdvanceDocumentId,
                Net = net,
                Vat = vat,
                Gross = net + vat,
            };
            var stock = it.StockItemId is { } sId && stockById.TryGetValue(sId, out var s) ? s : null;
            // The normalized input sum type wins, otherwise a default is derived from the
            // document, the line, its stock item and the VAT status.
            item.VatSumType = sumTypes[it] ?? VatSumTypes.DefaultFor(d, item, stock, vatStatus)?.Code;
            item.CustomsCode = customsByItem[it] ?? SelfAssessment.CustomsCodeDigits(stock?.CustomsCode);
            // Self-assessed lines switch to the 0 % code valid at the tax date. If no such code
            // exists, the original code is kept while the rate and VAT are still zeroed.
            if (SelfAssessment.IsSelfAssessed(item.VatSumType) && item.VatRate != 0)
            {
                // Samozdanenie: položka sa vedie s 0 % sadzbou a bez DPH.
                item.VatRateCode = VatRates.CodeFor(allRates, 0, input.TaxDate) ?? item.VatRateCode;
                item.VatRate = 0m;
                item.Vat = 0m;
                item.Gross = item.Net;
            }
            d.Items.Add(item);
            // The new item is marked Added explicitly so it is inserted rather than matched to the
            // cleared lines.
            db.Entry(item).State = EntityState.Added;
        }
        // These checks need the final sum types, so they can only run after the items are built.
        if (d.VatNotApplied && d.Items.Any(i => SelfAssessment.IsSelfAssessed(i.VatSumType)))
            throw ApiException.Validation(new() { ["vatNotApplied"] = ["„Neuplatniť DPH“ nie je pri samozdanení možné – daň, ktorú platí príjemca (§ 69 ods. 2, 3 a 12, § 11 ZDPH), sa priznáva v období jej vzniku spolu s odpočítaním; voľbu zrušte."] });
        if (d.VatApplyDate is not null && d.Items.Any(i => SelfAssessment.IsSelfAssessed(i.VatSumType)))
            throw ApiException.Validation(new() { ["vatApplyDate"] = ["DUD nie je pri samozdanení možné – daň, ktorú platí príjemca (§ 69 ods. 2, 3 a 12, § 11 a § 20 ZDPH), vzniká dňom dodania a priznáva sa v tomto období spolu s odpočítaním (§ 49 ods. 2 písm. b) a c) ZDPH); voľbu „Nemeniť DUD“ zrušte."] });
        d.TotalNet = d.Items.Sum(i => i.Net);
        d.TotalVat = d.Items.Sum(i => i.Vat);
        var gross = d.TotalNet + d.TotalVat;
        // Cash totals are rounded to the nearest 0.05 with midpoint away from zero. For example,
        // 12.32 gives rounding −0.02 and a total of 12.30, while 12.33 gives +0.02 and 12.35.
        // Other payment methods get no rounding.
        d.Rounding = d.PaymentMethod == PaymentMethod.Cash ? Money.R2(Math.Round(gross / 0.05m, 0, MidpointRounding.AwayFromZero) * 0.05m - gross) : 0;
        d.TotalGross = gross + d.Rounding;
        // A default variable symbol is filled in only for numbered documents that have none.
        if (!string.IsNullOrEmpty(d.Number)) d.VariableSymbol ??= DefaultVariableSymbol(d);
        d.SearchKey = SearchText.Key(d.Number, d.PartnerName, d.PartnerIco, d.VariableSymbol, d.OrderNumber, d.ExternalNumber);
    }
}
