/*
 * Builds a draft journal posting for a document and returns it with any account numbers that are
 * not active. A header line on the counter account comes first. Then come revenue or expense lines
 * grouped by account, VAT lines for VAT payers, self-assessment lines, advance lines and rounding.
 * A balancing line absorbs any remaining gap. All lines go into one shared list whose first entry
 * must stay the header. Negative amounts are moved to the opposite side at the end.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;
using DocType = Briremex.Api.Domain.DocumentType;

namespace Briremex.Api.Features.Documents;

public partial class DocumentService
{
    /// <summary>Vytvorí účtovný návrh – pravidlo podľa typu dokladu + DPH rozpisom.</summary>
    public async Task<PostingPlan> BuildPostingLinesAsync(Document d)
    {
        // The posting date falls back to the tax date when no accounting date is set.
        var date = d.AccountingDate ?? d.TaxDate;
        // The first rule whose document type matches is used; a missing rule stops the posting
        // with a bad-request error.
        var rule = await db.PostingRules.FirstOrDefaultAsync(r => r.DocumentType == d.Type)
                   ?? throw ApiException.BadRequest("Chýba účtovný predpis pre tento typ dokladu.");
        // Active account numbers are collected here and used only at the end to report unknown
        // accounts, not to reject them.
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToHashSetAsync();
        var vatStatus = await VatPolicy.OfAsync(db, d.CompanyId);
        var booksVat = vatStatus.BooksVat;
        var allRates = await VatRates.AllAsync(db);
        var ratesByCode = VatRates.At(allRates, d.TaxDate);

        var lines = new List<JournalLine>();
        // Credit notes get sign -1, so every amount is built negative and later moved to the
        // opposite side by the final loop.
        var sign = d.Type is DocType.CreditNote or DocType.ReceivedCreditNote ? -1m : 1m;

        // Issued documents put the header on the debit side and the other lines on credit; other
        // document types mirror this.
        var issued = IsIssued(d.Type);

        // suma v mene dokladu prepočítaná na EUR a zaokrúhlená
        decimal Round(decimal amount) => Money.R2(Money.ToEur(amount, d.Currency, d.ExchangeRate));

        // pokladničná kniha v cudzej mene: výdajka sa oceňuje kurzom podľa nastavenia pokladne
        CashRegister? register = d.CashRegisterId is null ? null : await db.CashRegisters.FindAsync(d.CashRegisterId);
        // This rate override must run before the first Round call, because Round reads
        // d.ExchangeRate whenever it is called.
        if (register is not null && d.Type == DocType.CashExpense && d.Currency != "EUR" && register.Valuation != CashValuation.EcbDaily)
            d.ExchangeRate = await CashValuations.RateForExpenseAsync(db, register, d);

        // protiúčet: z dokladu, inak účet pravidla podľa typu dokladu
        var counterAccount = d.CounterAccount ?? d.Type switch
        {
            DocType.IssuedInvoice or DocType.CreditNote => rule.ReceivableAccount,
            DocType.ReceivedInvoice or DocType.ReceivedCreditNote => rule.PayableAccount,
            DocType.CashExpense or DocType.CashReceipt => register?.AccountNumber ?? rule.CashAccount,
            DocType.BankStatement => rule.BankAccount,
            _ => rule.ReceivableAccount
        };
        // Example: a credit note with TotalGross 120 in EUR gives -120 here, posted as debit -120
        // and flipped to credit 120 at the end.
        var total = Round(d.TotalGross) * sign;
        // The header must stay at index 0, because the difference calculation skips exactly the
        // first line.
        lines.Add(Line(counterAccount, issued ? total : 0, issued ? 0 : total, d.PartnerId, $"{d.Number} {d.PartnerName}".Trim()));

        // Items linked to an advance document are left out here and posted in the advance loop
        // instead.
        var items = d.Items.Where(i => i.AdvanceDocumentId == null).ToList();

        // výnos/náklad podľa účtu položky; neplátca účtuje v brutto
        foreach (var g in items.GroupBy(i => i.AccountNumber ?? (issued ? rule.DefaultRevenueAccount : rule.DefaultExpenseAccount)))
        {
            // Rounding is applied to each account group's sum, not to each item, so group totals
            // can differ from the header by cents.
            var openSide = Round(g.Sum(i => booksVat ? i.Net : i.Gross)) * sign;
            lines.Add(Line(g.Key, issued ? 0 : openSide, issued ? openSide : 0, d.PartnerId, g.First().Description));
        }

        if (booksVat)
        {
            // Rates are looked up by code among rates valid on the tax date; summaries with zero
            // VAT produce no line.
            foreach (var vat in DocumentMapping.VatSummary(items).Where(v => v.Vat != 0))
            {
                var vatSigned = Round(vat.Vat) * sign;
                lines.Add(Line(VatRates.VatAccount(ratesByCode.GetValueOrDefault(vat.VatRateCode), rule, issued, d.VatNotApplied), issued ? 0 : vatSigned, issued ? vatSigned : 0, d.PartnerId, $"DPH {vat.Rate:0.##} %", vat.VatRateCode));
            }
        }

        var defaultCardIds = VatSumTypes.StockIdsForDefault([d]);
        var defaultCards = defaultCardIds.Count == 0
            ? new Dictionary<Guid, StockItem>()
            : await db.StockItems.Where(x => defaultCardIds.Contains(x.Id)).ToDictionaryAsync(i => i.Id);

        var itemSumTypes = items.Select(i => (i, s: VatSumTypes.For(i, d, defaultCards)));

        // samozdanenie: odpočítanie aj daňová povinnosť podľa typu sumy
        foreach (var g in itemSumTypes.Where(x => SelfAssessment.IsSelfAssessed(x.s)).GroupBy(x => x.s.Code, x => x.i))
        {
            var st = SumTypeCatalog.Find(g.Key);
            var pct = st.RatePercent ?? 0m;
            // A sum type without a positive rate percent produces no self-assessment lines.
            if (pct <= 0) continue;
            var (outputCode, deductionCode) = SelfAssessment.TaxCodes(st);
            // A rate valid on the tax date with the same percentage is preferred, otherwise the
            // one with the latest ValidFrom. Without any match the code is the percentage text,
            // for example 20 becomes "20".
            var rate = ratesByCode.Values.FirstOrDefault(r => r.Rate == pct)
                       ?? allRates.Where(r => r.Rate == pct).OrderByDescending(r => r.ValidFrom).FirstOrDefault();
            var rc = rate?.Code ?? pct.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            var label = $"{SelfAssessment.RegimeLabel(st)} {SelfAssessment.Pct(pct)}";

            // Example: net 100 at 20 % gives Round(20), which is 20 converted to EUR and rounded,
            // times the sign.
            decimal DefaultRowValue(IEnumerable<DocumentItem> rows) => Round(rows.Sum(i => i.Net) * pct / 100m) * sign;

            decimal v;
            if (booksVat)
            {
                v = DefaultRowValue(g);
                if (v == 0) continue;
                // VAT payers debit deductible VAT on the input VAT account, carrying the deduction
                // tax code and section.
                lines.Add(Line(VatRates.VatAccount(rate, rule, false, false), v, 0m, d.PartnerId, $"DPH – odpočítanie, {label}", rc, deductionCode.Code, deductionCode.KvSection));
            }
            else
            {
                // č. 49 ods. 1: bez nároku na odpočítanie sa DPH prirátava k nákladu položky
                var ownTax = g.GroupBy(i => i.AccountNumber ?? (issued ? rule.DefaultRevenueAccount : rule.DefaultExpenseAccount))
                    .Select(x => (Acc: x.Key, V: DefaultRowValue(x))).Where(r => r.V != 0).ToList();
                // Without a deduction right the tax is debited to each item account group instead,
                // and v is their total.
                v = ownTax.Sum(r => r.V);
                if (v == 0) continue;
                foreach (var (acc, av) in ownTax)
                    lines.Add(Line(acc, av, 0, d.PartnerId, $"DPH bez nároku na odpočítanie (§ 49 ods. 1), {label}", rc));
            }
            // The output tax credit equals v in both branches, so it balances the debit lines just
            // added.
            lines.Add(Line(VatRates.VatAccount(rate, rule, true, false), 0, v, d.PartnerId, $"DPH – daňová povinnosť, {label}", rc, outputCode.Code, outputCode.KvSection));
        }

        // preddavky – účet preddavku a DPH z preddavku
        foreach (var g in d.Items.Where(i => i.AdvanceDocumentId != null).GroupBy(i => i.AdvanceDocumentId))
        {
            var firstAcc = g.First().AccountNumber;
            // The item's own account is kept only when it shares the first three characters of the
            // type's advance account.
            var advAcc = firstAcc != null && firstAcc.StartsWith(AdvanceAccount(d.Type)[..3]) ? firstAcc : AdvanceAccount(d.Type);

            // Despite the name, this is the net amount when the company books VAT.
            var gross = Round(g.Sum(i => booksVat ? i.Net : i.Gross)) * sign;
            lines.Add(Line(advAcc, issued ? 0 : gross, issued ? gross : 0, d.PartnerId, g.First().Description));

            if (!booksVat) continue;

            foreach (var vat in DocumentMapping.VatSummary(g).Where(v => v.Vat != 0))
            {
                var taxSigned = Round(vat.Vat) * sign;
                lines.Add(Line(VatRates.VatAccount(ratesByCode.GetValueOrDefault(vat.VatRateCode), rule, issued, false), issued ? 0 : taxSigned, issued ? taxSigned : 0, d.PartnerId, $"DPH z preddavku {vat.Rate:0.##} %", vat.VatRateCode));
            }
        }

        if (d.Rounding != 0)
        {
            var rounding = Round(d.Rounding) * sign;
            // The sign after the credit-note adjustment chooses the account: positive goes to
            // 648.000, negative to 548.000.
            lines.Add(Line(rounding > 0 ? "648.000" : "548.000", issued ? 0 : rounding, issued ? rounding : 0, d.PartnerId, "Zaokrúhlenie"));
        }

        // rozdiel medzi hlavičkou a súčtom ostatných riadkov
        var diff = Money.R2(total - (lines.Skip(1).Sum(l => l.Credit) - lines.Skip(1).Sum(l => l.Debit)) * (issued ? 1 : -1));
        if (diff != 0)
            lines.Add(Line(diff > 0 ? "648.000" : "548.000", issued ? 0 : diff, issued ? diff : 0, d.PartnerId, "Rozdiel súčtu položiek a hlavičky dokladu"));

        // záporné sumy sa presúvajú na opačnú stranu
        foreach (var l in lines)
        {
            // After the first swap Credit is positive, so the second check cannot undo it.
            if (l.Debit < 0)
            {
                l.Credit = -l.Debit;
                l.Debit = 0;
            }
            if (l.Credit < 0)
            {
                l.Debit = -l.Credit;
                l.Credit = 0;
            }
        }

        // Unknown accounts are returned alongside the lines, so the caller decides what to do with
        // them.
        var unknown = lines.Select(l => l.AccountNumber).Where(a => !accounts.Contains(a)).Distinct().ToList();
        return new PostingPlan(date, lines, unknown);
    }
}
