/*
 * Edits documents, issues numbers from number series and records payments with their journal
 * entries. UpdateAsync adjusts the input when a document command is current, enforces lock and
 * status rules, applies the input, then may renumber a draft before one save. NextNumberAsync
 * picks or creates the year's series and advances its counter, which the caller's save persists.
 * AddPaymentAsync registers the payment, then books it: proformas against the advance account plus
 * optional advance VAT, other documents through BookPaymentAsync. FinishPayment then settles the
 * status.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Sync;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

public partial class DocumentService
{
    public async Task<Document> UpdateAsync(Document d, DocumentInput input)
    {
        DocumentCommand.ValidateInput(input, d);
        var remote = DocumentCommand.Current;
        if (remote != null)
        {
            DocumentCommand.CheckAndAdopt(db, d);
            // Clearing Number here makes the renumbering step below skip, so the provisional
            // reference is not taken as a manual number.
            if (input.Number == d.ProvisionalRef || (remote.IsLocal && d.ProvisionalRef != null)) input = input with { Number = null };
            // For a non-local command on a sales invoice that still has a provisional reference,
            // the stored issue date is kept regardless of the input.
            if (!remote.IsLocal && d.ProvisionalRef != null
                && DocumentCommand.IsSalesInvoice(d.Type))
                input = input with { IssueDate = d.IssueDate };
        }
        EnsureNotVatLocked(d);
        EnsureNotLocked(d);
        // Only Draft and Issued documents pass; every other status is rejected before any field is
        // touched.
        if (d.Status is not (DocumentStatus.Draft or DocumentStatus.Issued))
            throw ApiException.Conflict("Zaúčtovaný, uhradený alebo stornovaný doklad nemožno upravovať.");
        if (IsProforma(d.Type) && d.PaidAmount != 0)
            throw ApiException.Conflict("Uhradenú preddavkovú faktúru nemožno upravovať – stornujte ju a vystavte novú.");
        if (input.Type != d.Type) throw ApiException.BadRequest("Typ dokladu nemožno zmeniť.");
        await EnsureVatPeriodOpenIfInReturnAsync(d, input);

        await ApplyAsync(d, input);

        // Renumbering needs a non-blank number that differs from the current one and manual
        // numbering enabled for the company. The comparison uses the untrimmed input, so " F1 "
        // against "F1" still enters the block; the trimmed value then equals the own number, which
        // the Id filter excludes from the duplicate check.
        var numberChanged = !string.IsNullOrWhiteSpace(input.Number)
            && input.Number != d.Number
            && await ManualNumbersAsync(d.CompanyId);
        if (numberChanged)
        {
            // Manual numbers are accepted only on drafts, even though ApplyAsync has already run
            // for issued ones.
            if (d.Status != DocumentStatus.Draft)
                throw ApiException.Conflict("Číslo vystaveného dokladu nemožno zmeniť.");
            var number = input.Number!.Trim();
            if (await db.Documents.AnyAsync(x => x.Type == d.Type && x.Number == number && x.Id != d.Id))
                throw ApiException.Conflict($"Doklad {number} už existuje.");
            d.Number = number;
            // The search key includes the number, so it is rebuilt whenever the number changes.
            d.SearchKey = SearchText.Key(d.Number, d.PartnerName, d.PartnerIco, d.VariableSymbol, d.OrderNumber, d.ExternalNumber);
        }

        d.UpdatedAt = DocumentCommand.Now;
        await db.SaveChangesAsync();
        return d;
    }

    // Porovná položky v poradí riadkov podľa popisu, množstva, ceny, sadzby DPH, zľavy, skladovej karty a preddavku.
    internal static bool ItemsChanged(IEnumerable<DocumentItem> current, IEnumerable<DocumentItemDto> next)
    {
        // Both sides are sorted by LineNo and compared field by field in that order, so a
        // different count, an edited field or two lines swapping LineNo all count as a change.
        var a = current.OrderBy(i => i.LineNo)
            .Select(i => (i.Description, i.Quantity, i.UnitPrice, i.VatRateCode, i.DiscountPercent, i.StockItemId, i.AdvanceDocumentId))
            .ToList();
        var b = next.OrderBy(i => i.LineNo)
            .Select(i => (i.Description, i.Quantity, i.UnitPrice, i.VatRateCode, i.DiscountPercent, i.StockItemId, i.AdvanceDocumentId))
            .ToList();
        return !a.SequenceEqual(b);
    }

    /// <summary>
    /// Any type not listed falls back to the generic internal-document name.
    /// </summary>
    public static string TypeName(DocumentType t) => t switch
    {
        DocumentType.IssuedInvoice => "Faktúra", DocumentType.IssuedProforma => "Preddavková faktúra",
        DocumentType.IssuedCreditNote => "Dobropis", DocumentType.ReceivedInvoice => "Došlá faktúra",
        DocumentType.ReceivedCreditNote => "Došlý dobropis", DocumentType.ReceivedProforma => "Došlá preddavková faktúra",
        DocumentType.CashReceipt => "Príjmový pokladničný doklad", DocumentType.CashExpense => "Výdavkový pokladničný doklad",
        DocumentType.BankStatement => "Bankový výpis", DocumentType.Quote => "Cenová ponuka",
        DocumentType.OrderReceived => "Prijatá objednávka", DocumentType.OrderIssued => "Vystavená objednávka",
        DocumentType.DeliveryNote => "Dodací list", DocumentType.PaymentOrder => "Príkaz na úhradu",
        DocumentType.Reminder => "Upomienka", DocumentType.StockReceipt => "Príjemka", DocumentType.StockIssue => "Výdajka",
        DocumentType.StockAdjustment => "Inventúrny rozdiel", _ => "Interný doklad"
    };

    /// <summary>
    /// Blank or null becomes null and anything else is trimmed, e.g. "  AB " gives "AB".
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Projecting to bool? lets a missing company yield null, which is treated as manual numbering
    /// allowed.
    /// </summary>
    public async Task<bool> ManualNumbersAsync(Guid companyId)
        => await db.Companies.Where(c => c.Id == companyId).Select(c => (bool?)c.ManualDocumentNumbers).FirstOrDefaultAsync() ?? true;

    public async Task<string> NextNumberAsync(DocumentType type, int year) =>
        await NextNumberAsync(type, year, null);

    /// <summary>
    /// Without a series code the year's series is chosen by default flag, then active flag, then
    /// code. A given code, upper-cased, also matches a series with an empty code and that prefix,
    /// and an unmatched code throws.
    /// </summary>
    public async Task<string> NextNumberAsync(DocumentType type, int year, string? seriesCode, DateOnly? date = null)
    {
        var companyId = company.RequireCompany();
        var code = seriesCode?.Trim().ToUpperInvariant();
        var series = string.IsNullOrEmpty(code)
            ? await db.NumberSeries.Where(x => x.DocumentType == type && x.Year == year)
                  .OrderByDescending(x => x.IsDefault).ThenByDescending(x => x.IsActive).ThenBy(x => x.Code).FirstOrDefaultAsync()
            : await db.NumberSeries.FirstOrDefaultAsync(x => x.DocumentType == type && x.Year == year
                && (x.Code == code || (x.Code == "" && x.Prefix == code)))
                ?? throw ApiException.BadRequest($"Číselný rad {code} pre rok {year} neexistuje.");
        // Only reached without a code: a new default series for this year copies prefix, code,
        // name, account and format from the type's series preferring the default one and then the
        // latest year, or uses built-in defaults.
        if (series == null)
        {
            var old = await db.NumberSeries.Where(x => x.DocumentType == type).OrderByDescending(x => x.IsDefault).ThenByDescending(x => x.Year).FirstOrDefaultAsync();
            var prefix = old?.Prefix ?? DefaultPrefix(type);
            series = new NumberSeries { CompanyId = companyId, DocumentType = type, Year = year, Prefix = prefix, NextNumber = 1, Code = string.IsNullOrEmpty(old?.Code) ? prefix : old.Code, Name = string.IsNullOrEmpty(old?.Name) ? NumberSeriesEndpoints.DefaultName(type) : old.Name, AccountNumber = old?.AccountNumber, IsDefault = true, IsActive = true, Format = old?.Format ?? "{prefix}{year}{number:0000}" };
            db.NumberSeries.Add(series);
        }
        else if (!series.IsActive) throw ApiException.Conflict($"Číselný rad {(series.Code == "" ? series.Prefix : series.Code)} je neaktívny.");
        var now = DateOnly.FromDateTime(DateTime.Today);
        // An explicit date gives its month. Without one, the current year uses today's month and
        // any other year uses January.
        var month = (date ?? (year == now.Year ? now : new DateOnly(year, 1, 1))).Month;
        if (series.ResetMonthly)
        {
            var period = $"{year}-{month:00}";
            // Monthly series restart when the stored period differs, e.g. period "…-03" and month
            // 4 set NextNumber to 1 and the period to "…-04".
            if (series.CounterPeriod != period) { series.NextNumber = 1; series.CounterPeriod = period; }
        }
        // Post-increment returns the current number and stores the next. Nothing is saved here, so
        // the counter change depends on the caller saving.
        var n = series.NextNumber++;
        series.Version++;
        return NumberSeries.Render(series.Format, series.Prefix, year, month, n);
    }

    /// <summary>
    /// Other types take the first two letters of the enum name, e.g. IssuedInvoice gives "IS".
    /// </summary>
    public static string DefaultPrefix(DocumentType type) => type == DocumentType.ReceivedProforma ? "DPF" : type.ToString()[..2].ToUpper();

    public async Task<Document> AddPaymentAsync(Document d, PaymentInput p, Guid? bankLineId = null, string? bankStatementNumber = null, string? moneyAccountOverride = null, bool bookAdvanceVat = true)
    {
        if (d.Status is DocumentStatus.Draft or DocumentStatus.Cancelled)
            throw ApiException.Conflict("Úhradu možno pridať iba k vystavenému alebo zaúčtovanému dokladu.");
        if (IsCommercial(d.Type)) throw ApiException.BadRequest("K obchodnému dokladu sa úhrada neeviduje.");
        if (p.Amount == 0) throw ApiException.BadRequest("Suma úhrady nesmie byť 0.");
        // A bank line already paired, in this document's unsaved payments or in the database,
        // returns the document unchanged instead of failing.
        if (bankLineId is Guid bl && (d.Payments.Any(x => x.BankLineId == bl) || await db.DocumentPayments.AnyAsync(x => x.BankLineId == bl))) return d;
        await EnsureOpenPeriodAsync(p.Date);
        // The VAT period must be open when VAT follows payment or when advance VAT will be booked
        // for a proforma.
        if (d.VatOnPayment
            || (IsProforma(d.Type) && bookAdvanceVat))
            await EnsurePaymentVatPeriodOpenAsync(d, p.Date);

        var pay = RegisterPayment(d, p, bankLineId, bankStatementNumber);

        // Úhrada preddavkovej faktúry sa účtuje medzi peňažným účtom a účtom preddavkov — preddavok je záväzok voči zákazníkovi alebo pohľadávka voči dodávateľovi.
        if (IsProforma(d.Type))
        {
            // A missing posting rule falls back to an empty rule, unlike BookPaymentAsync, which
            // requires one.
            var paidRule = await db.PostingRules.FirstOrDefaultAsync(r => r.DocumentType == d.Type) ?? new PostingRule();
            var moneyAccount = moneyAccountOverride ?? (p.Method == PaymentMethod.Cash ? paidRule.CashAccount : paidRule.BankAccount);
            var issued = IsIssued(d.Type);
            var eur = Money.ToEur(pay.Amount, d.Currency, d.ExchangeRate);
            // Issued proforma: money account debit, advance account credit; received proforma: the
            // reverse.
            var lines = new List<JournalLine>
            {
                Line(moneyAccount, issued ? eur : 0, issued ? 0 : eur, d.PartnerId, $"Úhrada preddavku {d.Number}"),
                Line(AdvanceAccountOf(d), issued ? 0 : eur, issued ? eur : 0, d.PartnerId, $"Úhrada preddavku {d.Number}")
            };
            Flip(lines);
            var je = await CreateEntryAsync(p.Date, $"Úhrada {d.Number}", lines, source: d);
            pay.JournalEntryId = je.Id;
            if (bookAdvanceVat) await BookAdvanceVatAsync(d, pay, eur, issued, paidRule);
        }
        else if (d.Status is DocumentStatus.Posted or DocumentStatus.Paid ||
            d.IsOpeningItem)
            await BookPaymentAsync(d, pay, p.AmountEur, p.ExchangeRate, moneyAccountOverride);

        FinishPayment(d);
        await db.SaveChangesAsync();
        return d;
    }

    // Úhrada bežného dokladu: peňažná strana proti pohľadávke/záväzku; pri cudzej mene sa rozdiel medzi
    // sumou v kurze dokladu a skutočnou sumou v eurách zaúčtuje ako kurzový zisk alebo strata.
    private async Task BookPaymentAsync(Document d, DocumentPayment pay, decimal? amountEur, decimal? exchangeRate = null, string? moneyAccountOverride = null)
    {
        // FirstAsync throws when the type has no posting rule.
        var rule = await db.PostingRules.FirstAsync(r => r.DocumentType == d.Type);
        var moneyAccount = moneyAccountOverride ?? (pay.Method == PaymentMethod.Cash ? rule.CashAccount : rule.BankAccount);
        var counter = d.CounterAccount ?? (IsPayable(d.Type) ? rule.PayableAccount : rule.ReceivableAccount);
        if (d.IsOpeningItem && d.CounterAccount == null)
        {
            // An opening item with no counter account borrows the first item's account, read from
            // loaded items or else the database. It is accepted only when non-empty and not
            // starting with 5 or 6.
            var openingCounter = d.Items.Count > 0
                ? d.Items[0].AccountNumber
                : await db.DocumentItems.Where(i => i.DocumentId == d.Id).Select(i => i.AccountNumber).FirstOrDefaultAsync();
            if (openingCounter is { Length: > 0 } and not ['5' or '6', ..]) counter = openingCounter;
        }
        // Issued non-credit-notes and received credit notes debit money, e.g. IssuedInvoice: true
        // == true, IssuedCreditNote: true == false.
        var debit = IsIssued(d.Type) == (d.Type is not (DocumentType.IssuedCreditNote or DocumentType.ReceivedCreditNote));
        var contractRate = EffectiveRate(d, pay.Date);
        var contract = Money.ToEur(pay.Amount, d.Currency, contractRate);
        // For EUR, actual equals contract. For foreign currency it takes the given EUR amount,
        // else converts at a positive given rate, else falls back to the contract value.
        var actual = d.Currency != "EUR" ? Money.R2(amountEur ?? (exchangeRate is > 0 ? Money.ToEur(pay.Amount, d.Currency, exchangeRate.Value) : contract)) : contract;
        var diff = Money.R2(actual - contract);
        int sign = Math.Sign(pay.Amount);
        var lines = new List<JournalLine>
        {
            Line(moneyAccount, debit ? actual : 0, debit ? 0 : actual, d.PartnerId, $"Úhrada {d.Number}"),
            Line(counter, debit ? 0 : contract, debit ? contract : 0, d.PartnerId, $"Úhrada {d.Number}")
        };
        // Example with debit: contract 100.00 and actual 102.00 give diff 2.00, a gain, so 663 is
        // credited 2.00 and debits of 102.00 equal credits of 100.00 + 2.00.
        if (diff != 0)
        {
            var gain = debit ? diff > 0 : diff < 0;
            var amt = Math.Abs(diff) * sign;
            var fxText = $"Kurzový rozdiel pri úhrade {d.Number}";
            lines.Add(gain
                ? Line(await FxAccountAsync("663"), 0, amt, d.PartnerId, fxText)
                : Line(await FxAccountAsync("563"), amt, 0, d.PartnerId, fxText));
            // Stored as positive for a gain and negative for a loss, independent of the payment
            // sign.
            pay.FxDifference = gain ? Math.Abs(diff) : -Math.Abs(diff);
        }
        pay.AmountEur = d.Currency != "EUR" ? actual : null;
        Flip(lines);
        var je = await CreateEntryAsync(pay.Date, $"Úhrada {d.Number}", lines, source: d);
        pay.JournalEntryId = je.Id;
    }

    private DocumentPayment RegisterPayment(Document d, PaymentInput p, Guid? bankLineId, string? number)
    {
        // The amount is rounded to two decimals, and PaidAmount is recomputed as the sum of all
        // payments in the collection, negative ones included.
        var pay = new DocumentPayment { DocumentId = d.Id, Date = p.Date, Amount = Money.R2(p.Amount), Method = p.Method,
            BankLineId = bankLineId, BankStatementNumber = number };
        d.Payments.Add(pay); db.DocumentPayments.Add(pay);
        d.PaidAmount = d.Payments.Sum(x => x.Amount);
        return pay;
    }

    // DPH z uhradeného preddavku sa účtuje samostatným zápisom, ak spoločnosť účtuje DPH.
    private async Task BookAdvanceVatAsync(Document d, DocumentPayment pay, decimal eur, bool issued, PostingRule rule)
    {
        // Companies that do not book VAT get no advance VAT entry.
        if (!(await VatPolicy.OfAsync(db, d.CompanyId)).BooksVat) return;
        var (lines, vatTotal) = AdvanceVatLines(d, eur, issued, rule,
            VatRates.At(await VatRates.AllAsync(db), pay.Date));
        // No VAT lines means no entry, and VatEntryId and VatAmount stay unset.
        if (lines.Count == 0) return;
        Flip(lines);
        var je = await CreateEntryAsync(pay.Date, (issued ? "Doklad k prijatej platbe" : "DPH z uhradeného preddavku") + " " + d.Number, lines, source: d);
        pay.VatEntryId = je.Id;
        pay.VatAmount = vatTotal;
    }

    private static void FinishPayment(Document d)
    {
        // Paid needs full coverage of a positive total, so zero-total documents never become Paid.
        // An Issued document becomes Paid only as an opening item.
        if (d.PaidAmount >= d.TotalGross && d.TotalGross > 0
            && (d.Status is not DocumentStatus.Issued || d.IsOpeningItem)) d.Status = DocumentStatus.Paid;
        d.UpdatedAt = DateTime.UtcNow;
    }

    // Protiúčet úhrady: pri preddavkovej faktúre účet preddavkov, inak záväzok alebo pohľadávka podľa pravidla účtovania.
    public static string PaymentCounterAccount(DocumentType paidType, PostingRule paidRule) =>
        IsProforma(paidType) ? AdvanceAccount(paidType) : IsPayable(paidType) ? paidRule.PayableAccount : paidRule.ReceivableAccount;

    /// <summary>
    /// The document's own counter account takes precedence over the type-based choice.
    /// </summary>
    public static string PaymentCounterAccount(Document paid, PostingRule paidRule) =>
        paid.CounterAccount ?? PaymentCounterAccount(paid.Type, paidRule);
}
