/*
 * Turns a batch of input rows into opening-balance invoices in one request. CreateAsync first
 * validates every row and collects the per-row errors under keys such as items[3].amount before
 * throwing. It then checks that each referenced partner exists and that no number is already used
 * by a stored document of the same type. Each row becomes a Posted document flagged IsOpeningItem,
 * with one zero-VAT line and the partner's details copied onto it. Nothing is saved until the
 * single SaveChangesAsync at the end, so an exception thrown before that point persists none of
 * the rows.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

public record OpeningItemInput(
    DocumentType Type, Guid? PartnerId, string Number, string? ExternalNumber,
    DateOnly IssueDate, DateOnly? DueDate, string? Currency, decimal? ExchangeRate,
    decimal Amount, string? AccountNumber, string? VariableSymbol, string? Note);

public record OpeningItemsInput(List<OpeningItemInput>? Items);

public record OpeningItemsResult(int Created, List<DocumentDto> Documents);

public static class OpeningItems
{
    public const string NotPostedMessage =
        "Doklad počiatočného saldokonta má príznak Neúčtovať – neúčtuje sa, slúži iba pre saldokonto.";
    public const string ReceivableText = "Počiatočný stav – neuhradená pohľadávka";
    public const string PayableText = "Počiatočný stav – neuhradený záväzok";
    public const string DefaultNote =
        "Počiatočné saldokonto – neuhradený doklad z predchádzajúceho obdobia (Neúčtovať).";

    public static bool IsAllowedType(DocumentType t) =>
        t == DocumentType.IssuedInvoice || t == DocumentType.ReceivedInvoice;

    public static async Task<OpeningItemsResult> CreateAsync(AppDbContext db, ICompanyContext cc, OpeningItemsInput input)
    {
        var companyId = cc.RequireCompany();
        var rows = input.Items ?? [];
        if (rows.Count == 0)
            throw ApiException.BadRequest("Zadajte aspoň jednu neuhradenú pohľadávku alebo záväzok.");

        var errors = new Dictionary<string, string[]>();
        // The duplicate key is the type plus the trimmed number, compared case-insensitively. So "
        // a1" and "A1" on two issued invoices clash, but the same number on an issued and a
        // received invoice does not. Only the later row of a clashing pair gets the error.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < rows.Count; i++)
        {
            var it = rows[i];
            if (!IsAllowedType(it.Type))
                errors[$"items[{i}].type"] =
                    ["Počiatočné saldokonto eviduje iba pohľadávky (odoslané faktúry) a záväzky (došlé faktúry)."];
            if (it.PartnerId is null) errors[$"items[{i}].partnerId"] = ["Partner je povinný."];
            if (string.IsNullOrWhiteSpace(it.Number))
                errors[$"items[{i}].number"] = ["Interné číslo dokladu je povinné."];
            else if (!seen.Add($"{it.Type}:{it.Number.Trim()}"))
                errors[$"items[{i}].number"] = [$"Číslo {it.Number.Trim()} je v tabuľke dvakrát."];
            if (it.Amount <= 0)
                errors[$"items[{i}].amount"] = ["Suma musí byť kladná – neuhradený zostatok dokladu."];
            if (it.DueDate is { } due && due < it.IssueDate)
                errors[$"items[{i}].dueDate"] = ["Splatnosť nemôže byť pred dátumom vystavenia."];
            // A blank currency counts as EUR. Any other currency needs a rate above zero, so a
            // null or zero rate fails.
            if (Currency(it) != "EUR" &&
                !(it.ExchangeRate is > 0))
                errors[$"items[{i}].exchangeRate"] = ["Pri cudzej mene je povinný kurz ECB."];
        }
        // All collected row errors are thrown together, so nothing past this point runs on invalid
        // input.
        if (errors.Count > 0) throw ApiException.Validation(errors);

        // Rows with a null PartnerId were rejected above, so every row has a value here.
        var partnerIds = rows.Select(i => i.PartnerId!.Value).Distinct().ToList();
        var partners = await db.Partners.Where(p => partnerIds.Contains(p.Id)).ToDictionaryAsync(p => p.Id);
        // A single missing partner fails the whole batch.
        if (partnerIds.Where(id => !partners.ContainsKey(id)).ToList().Count > 0)
            throw ApiException.NotFound("Partner");

        // Runs one query per document type against the trimmed numbers. Any stored document with a
        // matching number stops the batch with a conflict that lists every taken number.
        foreach (var grp in rows.GroupBy(i => i.Type))
        {
            var numbers = grp.Select(i => i.Number.Trim()).ToList();
            var taken = await db.Documents
                .Where(x => x.Type == grp.Key && numbers.Contains(x.Number))
                .Select(x => x.Number).ToListAsync();
            if (taken.Count > 0)
                throw ApiException.Conflict(
                    $"Doklad {string.Join(", ", taken)} už existuje – interné číslo musí byť v okruhu jedinečné.");
        }

        var rules = await db.PostingRules.ToDictionaryAsync(r => r.DocumentType);
        // If the active chart of accounts is empty, the account check below is skipped.
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToHashSetAsync();

        var created = new List<Document>();
        foreach (var it in rows)
        {
            var partner = partners[it.PartnerId!.Value];
            var isIssued = it.Type == DocumentType.IssuedInvoice;
            var rule = rules.GetValueOrDefault(it.Type);
            // The account is picked in this order: the row's own account, then the posting rule's
            // receivable or payable account for that type, then the fixed 311.000 for issued or
            // 321.000 for received invoices.
            var account = Clean(it.AccountNumber)
                ?? (isIssued ? rule?.ReceivableAccount : rule?.PayableAccount)
                ?? (isIssued ? "311.000" : "321.000");
            if (accounts.Count > 0 && !accounts.Contains(account))
                throw ApiException.BadRequest($"Účet {account} nie je v účtovom rozvrhu.");

            var currency = Currency(it);
            var number = it.Number.Trim();
            // The external number is kept only for received invoices.
            var external = isIssued ? null : Clean(it.ExternalNumber);
            var amount = Money.R2(it.Amount);

            // Without a due date, the issue date plus the partner's DefaultDueDays is used; issue
            // on the 10th with 14 days gives the 24th. The variable symbol is built from the
            // digits of the number for issued invoices, or of the external number (else the
            // number) for received ones, so "FA-17/045" gives "17045".
            var doc = new Document
            {
                CompanyId = companyId,
                Type = it.Type,
                Number = number,
                Status = DocumentStatus.Posted,
                IsOpeningItem = true,
                PartnerId = partner.Id,
                PartnerCode = partner.Code,
                PartnerName = partner.Name,
                PartnerIco = partner.Ico,
                PartnerDic = partner.Dic,
                PartnerIcDph = partner.IcDph,
                PartnerStreet = partner.Street,
                PartnerCity = partner.City,
                PartnerZip = partner.Zip,
                PartnerCountry = partner.Country,
                IssueDate = it.IssueDate,
                TaxDate = it.IssueDate,
                DueDate = it.DueDate ?? it.IssueDate.AddDays(partner.DefaultDueDays),
                ReceivedDate = isIssued ? null : it.IssueDate,
                ExternalNumber = external,
                Currency = currency,
                ExchangeRate = currency == "EUR" ? 1m : it.ExchangeRate!.Value,
                PaymentMethod = PaymentMethod.Transfer,
                VariableSymbol = Clean(it.VariableSymbol) ?? Digits(isIssued ? number : external ?? number),
                Note = Clean(it.Note) ?? DefaultNote,
            };
            // The one line carries the whole amount as both net and gross at a zero VAT rate,
            // which is why the document totals below all equal the amount.
            doc.Items.Add(new DocumentItem
            {
                DocumentId = doc.Id,
                LineNo = 1,
                Description = isIssued ? ReceivableText : PayableText,
                Quantity = 1m,
                Unit = "ks",
                UnitPrice = amount,
                VatRateCode = "0",
                VatRate = 0m,
                DiscountPercent = 0m,
                AccountNumber = account,
                Net = amount,
                Vat = 0m,
                Gross = amount,
            });
            doc.TotalNet = amount;
            doc.TotalVat = 0m;
            doc.Rounding = 0m;
            doc.TotalGross = amount;
            // A zero paid amount leaves the whole balance open in the saldokonto.
            doc.PaidAmount = 0m;
            doc.SearchKey = SearchText.Key(doc.Number, doc.PartnerName, doc.PartnerIco, doc.VariableSymbol,
                doc.OrderNumber, doc.ExternalNumber);
            db.Documents.Add(doc);
            created.Add(doc);
        }

        await db.SaveChangesAsync();
        return new OpeningItemsResult(created.Count,
            created.Select(x => DocumentMapping.ToDto(x, true)).ToList());
    }

    /// <summary>
    /// A blank currency becomes EUR; anything else is trimmed and upper-cased, so " usd" becomes
    /// "USD".
    /// </summary>
    private static string Currency(OpeningItemInput it) =>
        string.IsNullOrWhiteSpace(it.Currency) ? "EUR" : it.Currency!.Trim().ToUpperInvariant();

    /// <summary>
    /// Whitespace-only strings become null, which lets the ?? fallbacks above take over.
    /// </summary>
    private static string? Clean(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Returns null when the input has no digits. For example, "ABC" gives null, so the document's
    /// variable symbol stays null.
    /// </summary>
    private static string? Digits(string? s)
    {
        if (s is null) return null;
        var d = new string(s.Where(char.IsDigit).ToArray());
        return d.Length > 0 ? d : null;
    }
}
