/*
 * Imports issued documents and expenses from the invoicing source into local documents, using
 * ImportKey so that a repeated sync skips or only cancels what already exists. New documents come
 * from FakturujMapper. Reconcile then moves their VAT and totals toward the source figures, within
 * a tolerance that depends on the item count, using Spread. Each document is then either issued
 * and posted or left for review. KnownSupplier only finds suppliers that IndexSupplier has already
 * recorded in the shared _suppliersByKey. SettleCreditNotesAsync books credit-note offsets only
 * between documents that were imported and posted earlier.
 */
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Integrations.Fakturuj;

public sealed partial class FakturujSyncService
{
    /// <summary>Vydaný doklad z fakturuj.si: existujúci sa len stornuje alebo porovná so sumou zdroja,
    /// nový sa založí, zosúladí so sumou fakturuj.si a podľa výsledku vystaví alebo nechá na kontrolu.</summary>
    private async Task ImportIssuedAsync(JsonElement d, DocumentType type, string key, IntegrationConnection conn,
        IntegrationSyncRun run, List<string> errors, CancellationToken ct)
    {
        var state = d.Str("state");
        // ImportKey is how later runs recognise a document that was already imported.
        var existing = await db.Documents.FirstOrDefaultAsync(x => x.ImportKey == key, ct);
        if (existing is not null)
        {
            // The only change made to an existing document is a cancellation. A document that is
            // already cancelled is not cancelled again and falls through to the skipped branch.
            if (FakturujMapper.IsCancelledState(state) && existing.Status != DocumentStatus.Cancelled)
            {
                await documents.CancelAsync(existing, null);
                run.Updated++;
            }
            else
            {
                // The comparison below only records differences in _differing or
                // _slightlyDiffering and never alters the document.
                run.Skipped++;
                // Drafts, cancelled documents and cash documents are not compared. Cash documents
                // are also exempt from gross matching in Reconcile.
                if (existing.Status is not (DocumentStatus.Draft or DocumentStatus.Cancelled)
                    && existing.PaymentMethod != PaymentMethod.Cash
                    && FakturujMapper.SourceGross(d) is { } source)
                {
                    // Absolute values are compared, so a negative local total matches a positive
                    // source total. Example: local -120.00 and source 120.02 give a diff of 0.02.
                    // Within tolerance this counts as slightly differing; a diff of zero counts as
                    // nothing.
                    var diff = Math.Abs(Math.Abs(existing.TotalGross) - Math.Abs(source));
                    if (diff > ToleranceFor(d.Arr("items").Count)) _differing.Add(existing.Number);
                    else if (diff != 0) _slightlyDiffering++;
                }
                if (type == DocumentType.Invoice)
                    await RecordCardPaymentsAsync(existing, d, conn, errors, ct);
            }
            return;
        }
        // A new document is created only from an issued state. No key is stored for anything else,
        // so it is evaluated again on the next run.
        if (!FakturujMapper.IsIssuedState(state)) { run.Skipped++; return; }

        var partner = await PartnerForAsync(d, "client", "clientSnapshot", run, ct);
        // PeriodOpenAsync is queried only when the delivery date falls in another year. The date
        // is kept only if that period is open.
        var keepDelivery = FakturujMapper.DeliveryInOtherYear(d) is { } delivery && await PeriodOpenAsync(delivery, ct);
        // Advance invoices get no revenue-account resolver. For other types each item is mapped by
        // partner and item kind, and the account stays null when _accounts is null.
        var input = FakturujMapper.Issued(d, type, partner.Id, await FallbackRateAsync(d, "issueDate", ct),
            type == DocumentType.AdvanceInvoice
                ? null
                : (JsonElement it) => _accounts?.Revenue(partner.Id, it.Str("itemKind")),
            keepDelivery);
        var doc = await documents.CreateAsync(input);
        doc.ImportKey = key;
        // The credit-note link is set only when the source carries both the invoice object and its
        // number.
        if (type == DocumentType.CreditNote && d.Prop("invoice") is { } credited
            && credited.Str("invoiceNumber") is { } creditedNumber)
            doc.CreditedDocumentNumber = creditedNumber;
        // Reconcile restores the items on a mismatch, so the saved document then holds the values
        // produced by the mapper.
        var mismatch = Reconcile(doc, FakturujMapper.SourceGross(d), null, FakturujMapper.IssuedVatCorrections(d));
        await db.SaveChangesAsync(ct);
        run.Created++;
        // A document sent to review is still saved and counted as created.
        if (mismatch is not null) { Review(doc, mismatch, run, errors); return; }
        // Advance invoices are issued but not posted.
        await IssueAndPostAsync(doc, type != DocumentType.AdvanceInvoice, conn, run, errors);
        // The status is read after IssueAndPostAsync because that call may leave the document
        // unposted. Card payments are recorded only on posted invoices.
        if (type == DocumentType.Invoice && doc.Status == DocumentStatus.Posted)
            await RecordCardPaymentsAsync(doc, d, conn, errors, ct);
    }

    /// <summary>Raz za beh založí účet 261.100 a pravidlo bankových výpisov, ktoré výplatu Stripe
    /// priradí na tento účet.</summary>
    private async Task EnsureCardClearingAsync(CancellationToken ct)
    {
        // The flag lives on the service instance, so the database checks run once per instance.
        if (_cardClearingReady) return;
        if (!await db.Accounts.AnyAsync(a => a.Number == CardClearingAccount, ct))
            db.Accounts.Add(Seed.ApplyAccountDefaults(new Account { CompanyId = _companyId, Number = CardClearingAccount,
                Name = "Peniaze na ceste – platby kartou (Stripe)", Type = AccountType.Asset, IsAnalytic = true }));
        // An existing rule is detected by its target account alone, so a rule with edited text or
        // fields is not duplicated.
        if (!await db.BankRules.AnyAsync(r => r.AccountNumber == CardClearingAccount, ct))
            db.BankRules.Add(new BankRule { CompanyId = _companyId, Name = "Výplaty Stripe – platby kartou", SequenceNo = 5,
                Field = BankRuleField.CounterpartyName, Operator = BankRuleOperator.Contains, Value = CardPayoutKeyword,
                Direction = BankRuleDirection.Incoming, AccountNumber = CardClearingAccount,
                Text = "Výplata Stripe – platby kartou",
                Note = "Založila synchronizácia s fakturuj.si: výplata Stripe na banku vyrovnáva platby kartou zaevidované na 261.100; poplatky Stripe ostávajú ako zostatok účtu 261.100." });
        await db.SaveChangesAsync(ct);
        // The flag is set only after a successful save, so a failed save is retried on the next
        // call.
        _cardClearingReady = true;
    }

    /// <summary>Zápočty dobropisov s faktúrami podľa platieb typu SETTLEMENT vo fakturuj.si. Započíta sa
    /// len medzi zaúčtovanými dokladmi v rovnakej mene, keď suma nepresahuje otvorenú sumu oboch.</summary>
    private async Task SettleCreditNotesAsync(IReadOnlyList<JsonElement> invoices,
        IntegrationConnection conn, IntegrationSyncRun run, List<string> info, CancellationToken ct)
    {
        // Offsets need both documents posted, and without auto-post imported documents are never
        // posted here.
        if (!conn.AutoPost) return; // doklady zostávajú v pracovnom stave – zápočet stojí na oboch zaúčtovaných dokladoch
        var settled = 0;
        var waiting = 0;
        var refused = new List<string>();
        foreach (var invoice in invoices)
        {
            if ((invoice.Str("_id") ?? invoice.Str("id")) is not { } invoiceId) continue;
            foreach (var p in invoice.Arr("payments").Where(p => p.Str("source") == "SETTLEMENT"))
            {
                // A settlement entry is usable only with a credit-note number, a positive amount
                // and a date.
                if (p.Str("creditNote") is not { } creditNumber || p.Dec("amount") is not { } amount || amount <= 0
                    || p.Day("date") is not { } date)
                    continue;

                var invoiceKey = FakturujMapper.InvoiceKey(invoiceId);
                var creditKey = FakturujMapper.CreditNoteKey(creditNumber);
                // Payments are loaded on both documents for the duplicate check and the paid
                // amounts that follow.
                var docInvoice = await db.Documents.Include(d => d.Payments)
                    .FirstOrDefaultAsync(d => d.ImportKey == invoiceKey && d.Type == DocumentType.Invoice, ct);
                var docCredit = await db.Documents.Include(d => d.Payments)
                    .FirstOrDefaultAsync(d => d.ImportKey == creditKey && d.Type == DocumentType.CreditNote, ct);
                // If either side has not been imported yet, the entry is skipped without being
                // counted as waiting.
                if (docInvoice is null || docCredit is null) continue;
                // An offset is recognised by the credit-note number stored as its
                // BankStatementNumber, which is the reference passed to AddOffsetPairAsync. A
                // second settlement between the same pair is therefore also skipped.
                if (docInvoice.Payments.Any(x => x.Method == PaymentMethod.Offset && x.BankStatementNumber == docCredit.Number)) continue;
                amount = Money.R2(amount);
                // Without a currency on the payment, the invoice currency is used. Both documents
                // must be in that currency.
                var currency = (p.Str("currency") ?? docInvoice.Currency).ToUpperInvariant();
                // Each document's open amount gets one cent of slack. Example: a total of 100.00
                // with 40.00 paid accepts amounts up to 60.01.
                if (!(docInvoice.Status == DocumentStatus.Posted || docInvoice.Status == DocumentStatus.Paid)
                    || !(docCredit.Status == DocumentStatus.Posted || docCredit.Status == DocumentStatus.Paid)
                    || docInvoice.Currency != currency || docCredit.Currency != currency
                    || amount > docInvoice.TotalGross - docInvoice.PaidAmount + 0.01m
                    || amount > docCredit.TotalGross - docCredit.PaidAmount + 0.01m)
                {
                    // Waiting entries are not marked in any way and are evaluated again on the
                    // next run.
                    waiting++;
                    continue;
                }

                try
                {
                    await documents.AddOffsetPairAsync(docInvoice, docCredit, amount, date, docCredit.Number);
                    settled++;
                }
                catch (ApiException ex)
                {
                    refused.Add($"{docInvoice.Number} – {docCredit.Number}: {ex.Detail ?? ex.Title}");
                    // Clearing the tracker discards the partly applied offset so that a later save
                    // does not store it. Clearing also detaches the run, so the run is attached
                    // again.
                    db.ChangeTracker.Clear();
                    Reattach(run);
                }
            }
        }
        if (settled > 0) info.Add($"Zápočty dobropisov s faktúrami podľa fakturuj.si: {settled}");
        if (waiting > 0) info.Add($"Zápočty dobropisov nezaúčtované – doklad nie je zaúčtovaný alebo má inú otvorenú sumu než fakturuj.si: {waiting}");
        // Only the first three reasons are listed, followed by an ellipsis.
        if (refused.Count > 0) info.Add($"Zápočty dobropisov odmietnuté: {refused.Count} – {string.Join("; ", refused.Take(3))}{(refused.Count > 3 ? "; …" : "")}");
    }

    /// <summary>Dodávateľ prijatého výdavku: z dokladu, inak z dodávateľov známych z iných dokladov,
    /// inak – ak výdavok nesie DPH – z údajov dokladu.</summary>
    private async Task<Partner?> ExpensePartnerAsync(JsonElement e, IntegrationSyncRun run, CancellationToken ct)
    {
        // The supplier on the document wins. After that comes a supplier known by expense name,
        // and then the document data when VAT is present.
        if (HasSupplier(e)) return await PartnerForAsync(e, "supplier", "supplierSnapshot", run, ct);
        if (KnownSupplier(e) is { } supplier)
        {
            if (await UpsertPartnerAsync(supplier, ct)) run.Partners++;
            // The partner is looked up again right after the upsert and must exist.
            return await FindPartnerAsync(supplier, ct) ?? throw new InvalidOperationException("partner upsert lost");
        }
        // An expense with no supplier and no VAT returns null, which sends it to review in
        // ImportExpenseAsync.
        if ((e.Dec("vatAmount") ?? 0) > 0) return await PartnerForAsync(e, "supplier", "supplierSnapshot", run, ct);
        return null;
    }

    private static bool HasSupplier(JsonElement e)
    {
        // Only an object with a company name counts as a supplier.
        static bool Named(JsonElement? o) => o is { ValueKind: JsonValueKind.Object } a && a.Str("companyName") is not null;
        return Named(e.Prop("supplier")) || Named(e.Prop("supplierSnapshot"));
    }

    /// <summary>Zapamätá dodávateľa podľa názvu firmy; ten istý názov s inou krajinou robí kľúč nespoľahlivým.</summary>
    private void IndexSupplier(JsonElement e)
    {
        if (e.Prop("supplier") is not { ValueKind: JsonValueKind.Object } s) return;
        if (FakturujMapper.SupplierKey(s.Str("companyName")) is not { } key) return;
        // The first supplier seen under a key is kept. A later one with the same key and a
        // different country sets the entry to null, and a null entry stays null because the
        // pattern on known fails.
        if (!_suppliersByKey.TryGetValue(key, out var known)) _suppliersByKey[key] = s;
        else _suppliersByKey[key] = known is { } k && FakturujMapper.CountryOf(k) == FakturujMapper.CountryOf(s) ? k : null;
    }

    /// <summary>Dodávateľ známy z iných dokladov podľa názvu výdavku.</summary>
    private JsonElement? KnownSupplier(JsonElement e)
        => FakturujMapper.SupplierKey(e.Str("name")) is { } key && _suppliersByKey.TryGetValue(key, out var supplier)
            ? supplier
            : null;

    /// <summary>Oblasť dodávateľa pre DPH podľa jeho krajiny a IČ DPH.</summary>
    private static PartnerArea AreaOfSupplier(JsonElement supplier)
    {
        // The Partner is a throwaway that lets ApplyPartner parse the country and VAT ID. It is
        // never added to the context.
        var partner = new Partner();
        FakturujMapper.ApplyPartner(supplier, partner);
        return VatSumTypes.AreaOf(partner.Country, partner.IcDph);
    }

    private async Task ImportExpenseAsync(JsonElement e, IntegrationConnection conn, IntegrationSyncRun run,
        List<string> errors, CancellationToken ct)
    {
        var key = FakturujMapper.ExpenseKey(Id(e));
        // Expenses that already exist are never updated.
        if (await db.Documents.AnyAsync(x => x.ImportKey == key, ct)) { run.Skipped++; return; }

        var partner = await ExpensePartnerAsync(e, run, ct);
        // Guid.Empty stands in for the partner when none was found.
        var account = _accounts?.Expense(partner?.Id ?? Guid.Empty, FakturujMapper.ExpenseTexts(e));
        var input = FakturujMapper.Expense(e, partner?.Id, await FallbackRateAsync(e, "issueDate", ct), account);
        var doc = await documents.CreateAsync(input);
        doc.ImportKey = key;
        var (sourceGross, sourceVat) = FakturujMapper.ExpenseTotals(e);
        // The review reasons come in order: no partner, then the mapper's reason, then Reconcile.
        // Reconcile runs only when both earlier checks give null.
        string? review = partner is null
            ? $"výdavok „{e.Str("name")?.Trim()}“ nemá dodávateľa ani DPH – vyberte dodávateľa, jeho krajina rozhoduje o samozdanení DPH (§ 69 ods. 3 ZDPH)"
            : FakturujMapper.ExpenseReview(e)
                ?? Reconcile(doc, sourceGross, sourceVat);
        await db.SaveChangesAsync(ct);
        run.Created++;
        if (review is not null) { Review(doc, review, run, errors); return; }
        // Expenses are always posted when no review is needed.
        await IssueAndPostAsync(doc, post: true, conn, run, errors);
    }

    /// <summary>Zosúladí DPH a sumu dokladu s údajmi fakturuj.si v rámci tolerancie; keď sa to nedá,
    /// vráti položky do pôvodného stavu a vráti dôvod rozdielu.</summary>
    private static string? Reconcile(Document doc, decimal? sourceGross, decimal? sourceVat,
        IReadOnlyDictionary<string, decimal>? vatCorrections = null)
    {
        // Items deducting an advance document are left out of all adjustments. Totals still
        // recomputes the whole document.
        var items = doc.Items.Where(i => !i.AdvanceDocumentId.HasValue).ToList();
        if (items.Count == 0) return null;
        var tolerance = ToleranceFor(items.Count);
        var vatItems = items.Where(i => i.VatRate != 0).ToList();

        // This snapshot lets Mismatch restore every adjusted item before returning its reason.
        var before = items.Select(i => (item: i, i.Net, i.Vat, i.Gross)).ToList();
        string? Mismatch(string reason)
        {
            foreach (var (item, net, vat, gross) in before) { item.Net = net; item.Vat = vat; item.Gross = gross; }
            Totals(doc);
            return reason;
        }

        // With a source VAT total, the difference must be within tolerance and spread over the VAT
        // items.
        if (sourceVat is { } v)
        {
            var vat = items.Sum(i => i.Vat);
            if (Math.Abs(v - vat) > tolerance || !Spread(vatItems, v - vat))
                return Mismatch($"DPH {Money.Format(vat)} sa líši od DPH vo fakturuj.si {Money.Format(v)}");
        }
        else
        {
            // Without it, each rate is recomputed from summed net plus any correction. Example:
            // nets 33.33 and 33.33 at 20 give 13.33; items holding 6.67 and 6.67 make a delta of
            // -0.01 to spread.
            foreach (var group in vatItems.GroupBy(i => i.VatRateCode).ToList())
            {
                var computed = Money.R2(group.Sum(i => i.Net) * group.First().VatRate / 100)
                    + (vatCorrections?.GetValueOrDefault(group.Key) ?? 0);
                if (!Spread(group.ToList(), computed - group.Sum(i => i.Vat)))
                    return Mismatch($"DPH sadzby {group.Key} % ({Money.Format(group.Sum(i => i.Vat))}) sa nedá zosúladiť s výpočtom fakturuj.si ({Money.Format(computed)})");
            }
        }
        Totals(doc);

        if (sourceGross is { } g && doc.PaymentMethod != PaymentMethod.Cash)
        {
            var gross = doc.TotalGross;
            // The source total takes the sign of the local total. Example: local -50.00 and source
            // 50.01 give a target of -50.01 and a signed difference of -0.01.
            var signed = (gross < 0 ? -Math.Abs(g) : Math.Abs(g)) - gross;
            if (Math.Abs(signed) > tolerance)
                return Mismatch($"suma {Money.Format(gross)} sa líši od sumy vo fakturuj.si {Money.Format(g)}");
            if (signed != 0)
            {
                // When the source gave no VAT, the gross difference is absorbed as VAT. Otherwise
                // the largest net item takes it, so the VAT matched above is left unchanged.
                if (sourceVat is null && vatItems.Count > 0)
                {
                    if (!Spread(vatItems, signed))
                        return Mismatch($"suma {Money.Format(gross)} sa líši od sumy vo fakturuj.si {Money.Format(g)}");
                }
                else
                {
                    var last = items.OrderByDescending(i => Math.Abs(i.Net)).First();
                    last.Net += signed;
                    last.Gross += signed;
                }
                Totals(doc);
            }
        }
        return null;
    }

    /// <summary>Rozloží rozdiel DPH po centoch na položky tak, aby sa DPH žiadnej položky neodchýlila
    /// od jej vlastného výpočtu o viac ako jeden cent; vráti false, keď sa rozdiel rozložiť nedá.</summary>
    private static bool Spread(List<DocumentItem> items, decimal delta)
    {
        // A zero delta succeeds and nothing is changed.
        if (delta == 0) return true;
        var sign = delta > 0 ? 1 : -1;
        var cents = (int)Math.Round(Math.Abs(delta) * 100, MidpointRounding.AwayFromZero);
        var taken = new List<(DocumentItem item, int cents)>();
        // Items are tried from the largest VAT down, with line number breaking ties.
        foreach (var item in items.OrderByDescending(i => Math.Abs(i.Vat)).ThenBy(i => i.LineNo))
        {
            if (cents == 0) break;
            // This is how far, in cents, the item's VAT already deviates from its own rounded net
            // times rate.
            var own = (int)Math.Round((item.Vat - Money.R2(item.Net * item.VatRate / 100)) * 100, MidpointRounding.AwayFromZero);
            // An item may end at most one cent off in the delta's direction. With sign +1, own 0
            // allows 1 cent, own +1 allows none and own -1 allows 2.
            var take = Math.Min(cents, 1 - sign * own);
            if (take > 0) { taken.Add((item, take)); cents -= take; }
        }
        // Changes are applied only if the whole delta fits, so a failure leaves every item
        // untouched.
        if (cents != 0) return false;
        foreach (var (item, c) in taken)
        {
            // Gross moves with VAT, so each item's net stays as it was.
            var d = sign * c / 100m;
            item.Vat += d;
            item.Gross += d;
        }
        return true;
    }
}
