/*
 * Posts a cash paying document against an invoice that is already issued or posted. It validates
 * both documents and their periods, builds a journal entry of cash, counter-account and rounding
 * lines, and records the payment on the invoice. Changes are saved once, at the end.
 */
namespace Briremex.Api.Features.Documents;

using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

public partial class DocumentService
{
    private async Task<Document> PostPayingDocumentAsync(Guid paysId, Document d)
    {
        await EnsureOpenPeriodAsync(d.TaxDate);
        var inv = await db.Documents.Include(x => x.Items).Include(x => x.Payments)
            .FirstOrDefaultAsync(x => x.Id == paysId)
            ?? throw ApiException.NotFound("Uhrádzaný doklad");
        if (inv.Status is DocumentStatus.Draft or DocumentStatus.Cancelled)
            throw ApiException.Conflict("Uhrádzaný doklad musí byť vystavený alebo zaúčtovaný.");
        if (IsCommercial(inv.Type))
            throw ApiException.BadRequest("K obchodnému dokladu sa úhrada neeviduje.");
        await EnsurePaymentVatPeriodOpenAsync(inv, d.IssueDate);
        // An invoice that is still only issued is posted first, before its payment entry is built;
        // proformas and opening items skip this step.
        if (inv.Status == DocumentStatus.Issued && !IsProforma(inv.Type) && !inv.IsOpeningItem)
            await PostAsync(inv, false);

        var rule = await db.PostingRules.FirstOrDefaultAsync(r => r.DocumentType == d.Type)
            ?? throw ApiException.BadRequest("Chýba účtovný predpis pre tento typ dokladu.");
        var invRule = await db.PostingRules.FirstOrDefaultAsync(r => r.DocumentType == inv.Type) ?? new PostingRule();
        string counterAccount = PaymentCounterAccount(inv, invRule);
        bool issued = IsIssued(d.Type);
        // The amount applied to the invoice excludes cash rounding. For example, a gross of 10.00
        // with rounding 0.02 applies 9.98, while 10.00 goes through the cash account.
        decimal amount = Money.R2(d.TotalGross - d.Rounding);
        decimal gross = Eur(d.TotalGross);

        string? cashAccount = d.CashRegisterId is Guid registerId
            ? (await db.CashRegisters.FindAsync(registerId))?.AccountNumber
            : null;
        // The cash register's account, if one is found, takes precedence over the posting rule's
        // cash account.
        cashAccount ??= rule.CashAccount;

        var lines = new List<JournalLine>
        {
            Line(cashAccount, issued ? gross : 0m, issued ? 0m : gross, inv.PartnerId, $"{d.Number} {d.PartnerName}".Trim()),
            Line(counterAccount, issued ? 0m : Eur(amount), issued ? Eur(amount) : 0m, inv.PartnerId, $"Úhrada {inv.Number}"),
        };
        if (d.Rounding != 0m)
        {
            // The sign is flipped for received documents, so a positive value always credits
            // 648.000 and a negative one debits 548.000. This keeps the entry balanced: for an
            // issued 10.00 with rounding 0.02, the 0.02 credit plus the 9.98 credit equal the
            // 10.00 debit.
            decimal rounding = issued ? Eur(d.Rounding) : -Eur(d.Rounding);
            lines.Add(rounding > 0m
                ? Line("648.000", 0m, rounding, inv.PartnerId, "Zaokrúhlenie")
                : Line("548.000", -rounding, 0m, inv.PartnerId, "Zaokrúhlenie"));
        }
        Flip(lines);

        // Account validation runs before the journal entry is created, so an unknown account
        // leaves no partial entry behind.
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToHashSetAsync();
        var missing = lines.Select(l => l.AccountNumber).Where(a => !accounts.Contains(a)).Distinct().ToList();
        if (missing.Count > 0)
            throw ApiException.BadRequest($"Účty {string.Join(", ", missing)} nie sú v účtovej osnove.");

        var entry = await CreateEntryAsync(d.TaxDate, $"{TypeName(d.Type)} {d.Number} – úhrada {inv.Number}", lines, d, inv.Number, false);
        d.JournalEntryId = entry.Id;
        d.Status = DocumentStatus.Posted;
        d.UpdatedAt = DateTime.UtcNow;

        var payment = RegisterPayment(inv, new PaymentInput(d.IssueDate, amount, PaymentMethod.Cash, null, null), null, d.Number);
        payment.JournalEntryId = entry.Id;
        payment.PayingDocumentId = d.Id;
        // Proforma payments also book advance VAT, using the amount converted with the invoice's
        // currency and rate.
        if (IsProforma(inv.Type))
            await BookAdvanceVatAsync(inv, payment, Money.ToEur(amount, inv.Currency, inv.ExchangeRate), IsIssued(inv.Type), invRule);

        FinishPayment(inv);
        await db.SaveChangesAsync();
        return d;

        // Converts using the paying document's own currency and exchange rate, not the invoice's.
        decimal Eur(decimal value) => Money.ToEur(value, d.Currency, d.ExchangeRate);
    }
}
