using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Sync;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

/// <summary>
/// Accounting layer over documents: posting to the journal, offsetting, cancellation of
/// postings and the checks of closed fiscal years, VAT periods and cash-book balances.
/// </summary>
public partial class DocumentService
{
    /// <summary>Offsetting (zápočet): two posted invoices are settled against each other by
    /// one journal entry. Each document's counter account (or the rule's receivable/payable
    /// account) gets the offset amount converted to EUR at the document's rate; a difference
    /// between the two sides goes to account 563 or 663. Both documents get an offset
    /// payment that references the journal entry.</summary>
    public async Task<JournalEntry> AddOffsetPairAsync(Document a, Document b, decimal amount, DateOnly date, string number)
    {
        if (amount <= 0) throw ApiException.BadRequest("Suma zápočtu musí byť kladná.");
        foreach (var x in new[] { a, b })
        {
            if (x.Status is not (DocumentStatus.Posted or DocumentStatus.Paid))
                throw ApiException.Conflict($"Doklad {x.Number} nie je zaúčtovaný – zápočet nemožno zaúčtovať.");
        }
        await EnsureOpenPeriodAsync(date);
        foreach (var x in new[] { a, b })
            await EnsurePaymentVatPeriodOpenAsync(x, date);

        var lines = new List<JournalLine>();
        foreach (var d in new[] { a, b })
        {
            var rule = await db.PostingRules.FirstOrDefaultAsync(r => r.DocumentType == d.Type) ?? new PostingRule();
            var account = d.CounterAccount ?? (IsPayable(d.Type) ? rule.PayableAccount : rule.ReceivableAccount);
            // The flag puts the line on the credit side for issued documents that are not credit
            // notes and for received credit notes. Received invoices and issued credit notes are
            // debited.
            bool debit = IsIssued(d.Type) != (d.Type is DocumentType.CreditNote or DocumentType.ReceivedCreditNote);
            // Each side is converted at its own rate valid on the offset date, so a revalued
            // document uses its revaluation rate.
            var rate = EffectiveRate(d, date);
            var eur = Money.ToEur(amount, d.Currency, rate);
            lines.Add(Line(account, debit ? 0 : eur, debit ? eur : 0, d.PartnerId, "Zápočet " + d.Number));
        }
        // Example: credits 1 000.00, debits 985.00 → fx 15.00 debited to the loss account. A
        // negative fx is credited to the gain account, and the entry then balances.
        var fx = Money.R2(lines.Sum(l => l.Credit) - lines.Sum(l => l.Debit));
        if (fx != 0)
        {
            // kurzový rozdiel ide na 563/663
            var kurz = "Kurzový rozdiel pri zápočte " + a.Number + " – " + b.Number;
            lines.Add(fx > 0
                ? Line(await FxAccountAsync("563"), fx, 0, a.PartnerId, kurz)
                : Line(await FxAccountAsync("663"), 0, -fx, a.PartnerId, kurz));
        }
        var entry = await CreateEntryAsync(date, "Zápočet " + a.Number + " – " + b.Number, lines, a,
            b.Number + " " + number, checkTotal: false);
        foreach (var d in new[] { a, b })
        {
            // Both documents record the same amount in their own currency, with the offset number
            // and the shared entry.
            var p = RegisterPayment(d, new PaymentInput(date, amount, PaymentMethod.Offset), null, number);
            p.JournalEntryId = entry.Id;
            FinishPayment(d);
        }
        await db.SaveChangesAsync();
        return entry;
    }

    /// <summary>Throws if the date falls in a closed fiscal year of the current company.</summary>
    public async Task EnsureOpenPeriodAsync(DateOnly date)
    {
        var companyId = company.RequireCompany();
        await FiscalYears.RequireOpenAsync(db, companyId, date);
    }

    /// <summary>The VAT closing that locks the document's VAT date (vatApplyDate, otherwise
    /// taxDate), or null when the period is open, the company files no VAT returns or the
    /// document has no VAT effect.</summary>
    public async Task<VatClosing?> VatPeriodLockAsync(Document d, VatStatus? status = null)
    {
        // Cheap checks come first; the VAT policy is loaded only when a closing covers the date.
        if (!VatClosingEndpoints.EntersReturnByVatDate(d)) return null;
        var lockingClosing = await VatClosingEndpoints.LockedClosingAtAsync(db,
            d.VatApplyDate ?? d.TaxDate);
        if (lockingClosing is null) return null;
        status ??= await VatPolicy.OfAsync(db, company.RequireCompany());
        if (!status.FilesReturn) return null;                    // a non-payer does not file VAT returns
        return await HasVatEffectAsync(d, status) ? lockingClosing : null;
    }

    /// <summary>Throws if the document's VAT date (vatApplyDate, otherwise taxDate) falls in
    /// a locked VAT period.</summary>
    public async Task EnsureVatPeriodOpenAsync(Document d, VatStatus? status = null)
    {
        var lockingClosing = await VatPeriodLockAsync(d, status);
        if (lockingClosing is not null)
            throw VatClosingEndpoints.Locked(lockingClosing, d.VatApplyDate is not null ? "vatApplyDate" : "taxDate");
    }

    /// <summary>VAT lock check for saving a document: when the document is in a VAT return,
    /// its current VAT date must be open, and a new VAT date from the input must not fall
    /// in a locked VAT period.</summary>
    public async Task EnsureVatPeriodOpenIfInReturnAsync(Document d, DocumentInput? input = null)
    {
        // Without input, the check is needed only for documents that enter the return by VAT date.
        if (!VatClosingEndpoints.EntersReturnByVatDate(d) && input is null) return;
        var status = await VatPolicy.OfAsync(db, company.RequireCompany());
        if (!status.FilesReturn || !VatClosingEndpoints.IsInReturn(d, status.SingleEntry)) return;
        await EnsureVatPeriodOpenAsync(d, status);
        if (input is null) return;
        // Moving the document's VAT date into a locked period.
        var newDate = input.VatApplyDate ?? input.TaxDate;
        // A changed VAT date matters only for return types that are not opening items or paying
        // documents and have VAT applied. Invoices with VAT on payment are also excluded.
        var moved = VatClosingEndpoints.ReturnTypes.Contains(d.Type) && !d.IsOpeningItem
            && d.PaysDocumentId is null && !input.VatNotApplied
            && (!input.VatOnPayment || d.Type != DocumentType.Invoice)
            && newDate != (d.VatApplyDate ?? d.TaxDate);
        if (!moved) return;
        var lockingClosing = await VatClosingEndpoints.LockedClosingAtAsync(db, newDate);
        if (lockingClosing is not null)
            throw VatClosingEndpoints.Locked(lockingClosing, input.VatApplyDate is not null ? "vatApplyDate" : "taxDate");
    }

    /// <summary>Whether the document has an effect on the VAT return: VAT on it, an issued
    /// type, a line with a VAT rate, or a line whose effective sum type yields return rows
    /// or sections.</summary>
    private async Task<bool> HasVatEffectAsync(Document d, VatStatus status)
    {
        if (d.TotalVat != 0) return true;
        if (IsIssued(d.Type)) return true;                     // issued documents write VAT even at a 0 % line
        // Items are loaded from the database when none are loaded, and attached so
        // StockIdsForDefault sees them.
        var items = d.Items.Count > 0 ? d.Items.ToList()
            : await db.DocumentItems.Where(i => i.DocumentId == d.Id).ToListAsync();
        if (items.Any(i => i.VatRate != 0)) return true;       // VAT on a line
        if (d.Items.Count == 0)
            foreach (var i in items) d.Items.Add(i);
        var stockIds = VatSumTypes.StockIdsForDefault([d]);
        var stock = stockIds.Count == 0 ? [] : await db.StockItems
            .Where(s => stockIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id);
        return items.Any(i =>
        {
            var entry = VatSumTypes.EffectiveOf(d, i, i.StockItemId is { } sid ? stock.GetValueOrDefault(sid) : null, status);
            return entry is not null && (entry.DpRows.Count > 0 || entry.KvSections.Count > 0);
        });
    }

    /// <summary>The VAT closing that locks a payment at the given date: only documents with
    /// VAT on payment or proforma invoices are concerned, opening items never; a company
    /// that does not book VAT is never locked.</summary>
    public async Task<VatClosing?> PaymentVatPeriodLockAsync(Document d, DateOnly paymentDate)
    {
        // Opening items are never locked.
        if ((!d.VatOnPayment && !IsProforma(d.Type)) || d.IsOpeningItem) return null;
        var lockingClosing = await VatClosingEndpoints.LockedClosingAtAsync(db, paymentDate);
        if (lockingClosing is null) return null;
        var status = await VatPolicy.OfAsync(db, company.RequireCompany());
        return status.BooksVat ? lockingClosing : null;
    }

    /// <summary>Throws if the payment date falls in a locked VAT period
    /// (see <see cref="PaymentVatPeriodLockAsync"/>).</summary>
    public async Task EnsurePaymentVatPeriodOpenAsync(Document d, DateOnly paymentDate)
    {
        var lockingClosing = await PaymentVatPeriodLockAsync(d, paymentDate);
        if (lockingClosing is not null)
            throw VatClosingEndpoints.Locked(lockingClosing, "date");
    }

    /// <summary>Throws if the document is VAT-locked or included in a closing of the
    /// summary VAT report.</summary>
    public static void EnsureNotVatLocked(Document d)
    {
        if (d.VatLocked)
            throw ApiException.Conflict(VatLockedMessage);
        if (d.SvClosingNo is { } no)
            throw ApiException.Conflict(
                $"Doklad je zahrnutý v uzávierke súhrnného výkazu DPH č. {no} – najprv zrušte uzávierku súhrnného výkazu.");
    }

    /// <summary>Throws if the document is locked.</summary>
    public static void EnsureNotLocked(Document d)
    {
        if (d.IsLocked)
            throw ApiException.Conflict(LockedMessage);
    }

    // ----- posting & cancellation -----

    public async Task<Document> PostAsync(Document d, bool allowNegativeCash = false)
    {
        DocumentCommand.CheckAndAdopt(db, d);
        // Only a Draft or Issued document without an entry can be posted.
        if (d.JournalEntryId is not null || d.Status is not (DocumentStatus.Draft or DocumentStatus.Issued))
            throw ApiException.Conflict("Doklad už je zaúčtovaný alebo stornovaný.");
        // The cash balance check runs before the paying-document branch, so cash expenses that pay
        // another document are checked too.
        if (d.Type == DocumentType.CashExpense)
            await EnsureCashBalanceAsync(d, allowNegativeCash);
        // A cash document paying another document is posted together with it.
        if (d.PaysDocumentId is { } paysId && d.Type is DocumentType.CashReceipt or DocumentType.CashExpense)
            return await PostPayingDocumentAsync(paysId, d);
        // A proforma invoice is not posted; only its payment is.
        if (IsProforma(d.Type))
            throw ApiException.BadRequest("Preddavková faktúra sa neúčtuje, účtuje sa až jej úhrada.");
        if (IsCommercial(d.Type))
            throw ApiException.BadRequest("Cenové ponuky, objednávky a dodacie listy sa neúčtujú. Vytvorte z nich faktúru.");
        if (d.IsOpeningItem)
            throw ApiException.BadRequest("Doklad počiatočného saldokonta má príznak Neúčtovať – neúčtuje sa, slúži iba pre saldokonto.");
        // The accounting date wins over the tax date; the fiscal year and the VAT period must both
        // be open.
        var postDate = d.AccountingDate ?? d.TaxDate;
        await EnsureOpenPeriodAsync(postDate);
        await EnsureVatPeriodOpenAsync(d);
        // Own transaction unless the caller already runs one.
        var tx = db.Database.CurrentTransaction is null ? await db.Database.BeginTransactionAsync() : null;
        try
        {
            var plan = await BuildPostingLinesAsync(d);
            if (plan.MissingAccounts.Count > 0)
                throw ApiException.BadRequest("Účty " + string.Join(", ", plan.MissingAccounts) +
                    " nie sú v účtovej osnove.");
            var lines = plan.Lines;
            // With checkTotal false, the plan's lines are not checked for balance here.
            var entry = await CreateEntryAsync(postDate, TypeName(d.Type) + " " + d.Number, lines, d, checkTotal: false);
            d.JournalEntryId = entry.Id;
            // Payments recorded before posting are booked now.
            if (!IsProforma(d.Type))
                foreach (var prior in d.Payments.Where(x => x.JournalEntryId is null && x.Amount != 0)
                                                .OrderBy(x => x.Date).ToList())
                    await BookPaymentAsync(d, prior, prior.AmountEur);
            // Paid only when payments cover a positive total; a zero-total document stays Posted.
            d.Status = d.PaidAmount >= d.TotalGross && d.TotalGross > 0 ? DocumentStatus.Paid : DocumentStatus.Posted;
            d.UpdatedAt = DocumentCommand.Now;
            // A concurrency conflict means the document changed meanwhile; it is reported like a
            // second posting.
            try { await db.SaveChangesAsync(); }
            catch (DbUpdateConcurrencyException)
            {
                throw ApiException.Conflict("Doklad už je zaúčtovaný alebo stornovaný.");
            }
            // Only a transaction begun here is committed; an outer transaction is committed by its
            // owner.
            if (tx is not null) await tx.CommitAsync();
            return d;
        }
        finally { if (tx is not null) await tx.DisposeAsync(); }
    }

    /// <summary>Checks that posting the cash document would not drive the balance of its
    /// cash register below zero on any day from the document's date, counting the other
    /// posted cash documents of the same register. With allowNegativeCash the posting is
    /// allowed but recorded in the audit log.</summary>
    private async Task EnsureCashBalanceAsync(Document d, bool allowNegativeCash)
    {
        // All registers and all posted cash documents are loaded, then filtered by register in
        // memory, because RegisterOf needs the register list.
        var registers = await db.CashRegisters.AsNoTracking().ToListAsync();
        var key = CashBook.RegisterOf(d, registers);
        var register = registers.FirstOrDefault(r => r.Id == key);
        var before = await db.Documents.AsNoTracking()
            .Where(x => x.Id != d.Id && (x.Type == DocumentType.CashReceipt || x.Type == DocumentType.CashExpense)
                && (x.Status == DocumentStatus.Posted || x.Status == DocumentStatus.Paid))
            .ToListAsync();
        // The document is appended as if posted, and the walk starts at its issue date.
        var bad = CashBook.FirstNegativeDay(
            before.Where(x => CashBook.RegisterOf(x, registers) == key).Append(d), register, d.IssueDate);
        if (bad is null) return;
        var message = $"{CashBook.Label(register)}: zostatok by po zaúčtovaní dokladu klesol na {CashBook.Format(bad.Balance, register)} (k {CashBook.FormatDate(bad.Date)}).";
        if (!allowNegativeCash)
            throw ApiException.Conflict(
                message + " Záporný zostatok pokladnice nie je dovolený – doplňte príjmový pokladničný doklad alebo opravte dátum či sumu výdavku. Zaúčtovanie môže potvrdiť len užívateľ s právom Všetko v module Účtovníctvo.",
                "cash_negative_balance");
        // The override is logged in the audit trail, and the audit row is saved with the posting.
        db.AuditEntries.Add(new AuditEntry
        {
            CompanyId = d.CompanyId,
            User = company.UserEmail ?? "systém",
            Entity = nameof(Document), EntityId = d.Id.ToString(), Action = "Modified", Label = d.Number,
            Changes = JsonSerializer.Serialize(new Dictionary<string, string?[]>
            {
                ["Záporný zostatok pokladnice"] = [null, "Zaúčtovanie potvrdené s právom Všetko. " + message],
            }),
        });
    }

    /// <summary>Moves negative amounts of each line to the opposite side.</summary>
    private static void Flip(List<JournalLine> lines)
    {
        // Example: Debit −5 becomes Credit 5, Debit 0.
        foreach (var l in lines)
        {
            if (l.Debit < 0) { l.Credit = -l.Debit; l.Debit = 0; }
            if (l.Credit < 0) { l.Debit = -l.Credit; l.Credit = 0; }
        }
    }

    /// <summary>Cancels the posting of a posted document; documents with recorded payments
    /// cannot be unposted.</summary>
    public async Task<Document> UnpostAsync(Document d)
    {
        // Payments are checked before the status, so a paid document gets the payments message.
        if (d.PaidAmount != 0 || d.Payments.Count > 0)
            throw ApiException.Conflict("Doklad má zaevidované úhrady – najprv stornujte úhrady.");
        if (d.Status != DocumentStatus.Posted)
            throw ApiException.Conflict("Zrušiť zaúčtovanie možno iba pri zaúčtovanom doklade.");
        return await RemovePostingAsync(d);
    }

    /// <summary>Removes the posting of a posted or paid document for a repair; only allowed
    /// inside a transaction that posts the document again.</summary>
    public async Task<Document> UnpostForRepairAsync(Document d)
    {
        // Without a surrounding transaction, the document would stay unposted if reposting failed.
        if (db.Database.CurrentTransaction is null)
            throw new InvalidOperationException(
                "UnpostForRepairAsync must run inside a transaction that posts the document again.");
        if (d.Status is not (DocumentStatus.Posted or DocumentStatus.Paid))
            throw ApiException.Conflict("Opraviť možno iba zaúčtovaný doklad.");
        return await RemovePostingAsync(d);
    }
}
