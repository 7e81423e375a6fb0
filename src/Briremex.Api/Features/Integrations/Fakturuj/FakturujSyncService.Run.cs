using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;
using Briremex.Api.Features.Bank.Feed;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>
/// Beh synchronizácie jednej firmy s fakturuj.si: partneri, zálohové faktúry, faktúry, dobropisy,
/// zápočty, výdavky a bankové pohyby; pri spúšťači <see cref="RepairTrigger"/> a
/// <see cref="RepairPreviewTrigger"/> len oprava (alebo náhľad opravy) už prevzatých dokladov.
/// </summary>
public sealed partial class FakturujSyncService
{
    public const string Provider = "fakturuj";
    public const string RepairTrigger = "repair";
    public const string RepairPreviewTrigger = "repair-preview";

    /// <summary>Účet peňazí na ceste pre platby kartou (Stripe) zaevidované vo fakturuj.si.</summary>
    public const string CardClearingAccount = "261.100";

    /// <summary>Text, podľa ktorého pravidlo bankových výpisov spozná výplatu Stripe.</summary>
    public const string CardPayoutKeyword = "Stripe";

    /// <summary>Behy, ktoré prechádzajú všetky doklady od dátumu „preberať od“ bez ohľadu na posledný beh.</summary>
    private static readonly HashSet<string> FullTriggers = ["manual-full", FakturujSyncJob.DailyTrigger];

    private const int MaxListedErrors = 20;

    private Guid _companyId;
    private DateOnly _syncFrom;
    private bool _historyLoaded;
    private bool _cardClearingReady;
    private FakturujAccounts? _accounts;
    private readonly List<string> _differing = [];
    private int _slightlyDiffering;
    private readonly Dictionary<string, JsonElement?> _suppliersByKey = new(StringComparer.Ordinal);

    /// <summary>
    /// Jeden beh pre firmu: založí záznam behu, prejde zoznamy fakturuj.si a zapíše výsledok do
    /// behu aj do napojenia. Chyba fakturuj.si sa zapíše ako neúspešný beh; iná chyba sa zapíše a pošle volajúcemu.
    /// </summary>
    public async Task<IntegrationSyncRun> RunAsync(Guid companyId, string trigger, string? requestedBy, CancellationToken ct)
    {
        // Set before any other work, because partner creation and item-error logging below read
        // _companyId.
        _companyId = companyId;
        var conn = await db.IntegrationConnections.FirstOrDefaultAsync(c => c.CompanyId == companyId && c.Provider == Provider, ct)
            ?? throw ApiException.NotFound("Napojenie na fakturuj.si");
        _syncFrom = conn.SyncFrom;

        var run = new IntegrationSyncRun
        {
            CompanyId = companyId, Provider = Provider, Trigger = trigger, StartedAt = DateTime.UtcNow,
        };
        // The run row is saved before any work starts, so a run that crashes still leaves a
        // record. Reattach later depends on this row already existing.
        db.IntegrationSyncRuns.Add(run);
        await db.SaveChangesAsync(ct);

        var info = new List<string>();
        var errors = new List<string>();
        var advanceCursor = false;
        var failed = false;
        Exception? crash = null;
        try
        {
            string apiKey;
            try { apiKey = protection.CreateProtector(FakturujModule.ProtectorPurpose).Unprotect(conn.ApiKeyProtected); }
            catch (CryptographicException ex)
            {
                // Wrapped as a FakturujException so an unreadable key is recorded as a failed run
                // and is not rethrown to the caller.
                throw new FakturujException(0, "Uložený kľúč fakturuj.si sa nedá prečítať – zadajte ho znova v nastaveniach napojenia.", ex);
            }

            if (IsRepair(trigger))
            {
                if (requestedBy is not null) info.Add($"Opravu spustil(a) {requestedBy}");
                await RepairAsync(apiKey, conn, trigger == RepairTrigger, run, info, errors, ct);
            }
            else
            {
                // Incremental runs list only records changed since the last start minus
                // CursorOverlap. Full triggers, and a connection with no LastSyncAt, pass null and
                // list everything.
                var since = !FullTriggers.Contains(trigger) && conn.LastSyncAt is { } last ? last - CursorOverlap : (DateTime?)null;
                advanceCursor = await SyncAsync(apiKey, conn, since, run, info, errors, ct);
            }
        }
        catch (FakturujException ex)
        {
            log.LogWarning("fakturuj.si sync ({Trigger}) of company {Company} failed: {Message}", trigger, companyId, ex.Message);
            errors.Insert(0, ex.Message);
            failed = true;
            // Clearing drops half-applied changes so the final SaveChanges cannot persist them.
            // Reattach puts the run back so its counters are still written.
            db.ChangeTracker.Clear();
            Reattach(run);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            log.LogError(ex, "fakturuj.si sync ({Trigger}) of company {Company} crashed", trigger, companyId);
            errors.Insert(0, "Synchronizácia sa prerušila: " + (ex is ApiException a ? a.Detail ?? a.Title : ex.Message));
            failed = true;
            db.ChangeTracker.Clear();
            Reattach(run);
            // Kept and rethrown only after the run and the connection status have been stored.
            crash = ex;
        }
        catch (OperationCanceledException ex)
        {
            errors.Insert(0, "Synchronizácia bola prerušená.");
            failed = true;
            db.ChangeTracker.Clear();
            Reattach(run);
            crash = ex;
        }

        // From here on CancellationToken.None is used, so a cancelled run still records its
        // outcome.
        run.FinishedAt = DateTime.UtcNow;
        run.Ok = errors.Count == 0;
        run.Message = Message(run, info, errors);
        // Reloaded because the tracker may have been cleared, which leaves conn detached.
        var stored = await db.IntegrationConnections.FirstOrDefaultAsync(c => c.Id == conn.Id, CancellationToken.None);
        if (stored is not null)
        {
            // The cursor moves to the start of this run, not its end, so records changed during
            // the run are listed again next time.
            if (advanceCursor) stored.LastSyncAt = run.StartedAt;
            // "error" means the run aborted; "warning" means it finished but some items reported
            // errors.
            stored.LastStatus = failed ? "error" : run.Ok ? "ok" : "warning";
            stored.LastError = errors.FirstOrDefault();
            stored.UpdatedAt = run.FinishedAt.Value;
        }
        await db.SaveChangesAsync(CancellationToken.None);
        log.LogInformation("fakturuj.si sync ({Trigger}) of company {Company}: {Created} created, {Updated} updated, {Skipped} skipped, {Posted} posted, {Errors} errors, bank {BankLines} lines",
            trigger, companyId, run.Created, run.Updated, run.Skipped, run.Posted, run.Errors, run.BankLines);
        // Rethrows with the original stack trace.
        if (crash is not null) ExceptionDispatchInfo.Capture(crash).Throw();
        return run;
    }

    /// <summary>Prevzatie dokladov; vráti true, keď sa žiadny doklad nepodarilo založiť s chybou
    /// (až vtedy sa posunie kurzor priebežnej synchronizácie).</summary>
    private async Task<bool> SyncAsync(string apiKey, IntegrationConnection conn, DateTime? since, IntegrationSyncRun run,
        List<string> info, List<string> errors, CancellationToken ct)
    {
        var external = conn.ExternalCompanyId;
        var clients = await client.ListAsync(apiKey, external, "clients", since, ct);
        var advances = await client.ListAsync(apiKey, external, "advance-invoices", since, ct);
        var invoices = await client.ListAsync(apiKey, external, "invoices", since, ct);
        var creditNotes = await client.ListAsync(apiKey, external, "credit-notes", since, ct);
        var expenses = await client.ListAsync(apiKey, external, "expenses", since, ct);

        // Records without an ID are left out here, since Id would throw. Duplicate IDs keep the
        // texts of the first record.
        var expenseTexts = expenses
            .Where(e => (e.Str("_id") ?? e.Str("id")) is not null)
            .GroupBy(e => FakturujMapper.ExpenseKey(Id(e)))
            .ToDictionary(g => g.Key, g => FakturujMapper.ExpenseTexts(g.First()).OfType<string>().ToArray(), StringComparer.Ordinal);
        _accounts = await FakturujAccounts.LoadAsync(db, CompanyItemKind(invoices.Concat(creditNotes)), expenseTexts, ct);

        var failed = 0;
        // One failing record does not stop the rest. Only these three exception types are
        // absorbed; anything else, including cancellation, aborts the whole run.
        async Task Each(IEnumerable<JsonElement> list, Func<JsonElement, Task> import)
        {
            foreach (var item in list)
            {
                ct.ThrowIfCancellationRequested();
                try { await import(item); }
                catch (Exception ex) when (ex is ApiException or DbUpdateException or InvalidOperationException)
                {
                    failed++;
                    run.Errors++;
                    errors.Add($"{Label(item)}: {(ex is ApiException a ? a.Detail ?? a.Title : ex.Message)}");
                    log.LogWarning(ex, "fakturuj.si sync of company {Company}: {Item} failed", _companyId, Label(item));
                    db.ChangeTracker.Clear();
                    Reattach(run);
                }
            }
        }

        await Each(clients, async c =>
        {
            if (c.Str("companyName") is null) return;
            if (await UpsertPartnerAsync(c, ct)) run.Partners++;
        });

        // A converted advance is updated only if it was imported earlier. Otherwise it is skipped
        // and counted once as an invoice.
        await Each(advances.Where(a => InRange(a, "issueDate")), async a =>
        {
            var key = FakturujMapper.AdvanceKey(Id(a));
            // Záloha vyúčtovaná faktúrou sa objaví až ako faktúra.
            if (FakturujMapper.ConvertedInvoiceId(a) is not null && !await db.Documents.AnyAsync(x => x.ImportKey == key, ct))
            {
                run.Skipped++;
                return;
            }
            await ImportIssuedAsync(a, DocumentType.AdvanceInvoice, key, conn, run, errors, ct);
        });
        await Each(invoices.Where(i => InRange(i, "issueDate")), i =>
            ImportIssuedAsync(i, DocumentType.Invoice, FakturujMapper.InvoiceKey(Id(i)), conn, run, errors, ct));
        await Each(creditNotes.Where(c => InRange(c, "issueDate")), c =>
            ImportIssuedAsync(c, DocumentType.CreditNote, FakturujMapper.CreditNoteKey(Id(c)), conn, run, errors, ct));

        // A settlement failure is listed but does not increase failed or run.Errors, so the cursor
        // still advances.
        try { await SettleCreditNotesAsync(invoices, conn, run, info, ct); }
        catch (Exception ex) when (ex is ApiException or DbUpdateException or InvalidOperationException)
        {
            errors.Add("Zápočty dobropisov: " + (ex is ApiException a ? a.Detail ?? a.Title : ex.Message));
            db.ChangeTracker.Clear();
            Reattach(run);
        }

        // Suppliers are indexed from every expense, including ones before SyncFrom, so
        // KnownSupplier can resolve them.
        foreach (var e in expenses) IndexSupplier(e);
        await Each(expenses.Where(e => InRange(e, "issueDate", "date")), e => ImportExpenseAsync(e, conn, run, errors, ct));

        // Bank errors are listed but never affect the return value, so they do not hold back the
        // cursor.
        await ImportBankAsync(apiKey, conn, since, run, info, errors, ct);

        // Only a full listing can show that a record is gone. An incremental listing would make
        // every unchanged document look orphaned.
        if (since is null)
        {
            // These prefixes are compared with ImportKey minus everything up to its first colon,
            // so they must match the key format produced by FakturujMapper.
            var seen = advances.Select(a => "adv:" + Id(a))
                .Concat(invoices.Select(i => "inv:" + Id(i)))
                .Concat(creditNotes.Select(c => "cn:" + Id(c)))
                .Concat(expenses.Select(e => "exp:" + Id(e)))
                .ToHashSet(StringComparer.Ordinal);
            info.AddRange(await DetectOrphanedImportsAsync(conn, seen, ct));
        }

        if (_differing.Count > 0)
            info.Add($"Suma {_differing.Count} prevzatých dokladov sa líši od fakturuj.si{ListSample(_differing, n => n)} – " +
                     "náhľad opravy ukáže „Opraviť doklady“");
        if (_slightlyDiffering > 0)
            info.Add($"Suma {_slightlyDiffering} prevzatých dokladov sa od fakturuj.si líši o centy v rámci tolerancie");
        if (_accounts.Summary() is { } accounts) info.Add(accounts);
        return failed == 0;
    }

    /// <summary>Bankové pohyby fakturuj.si idú cez <see cref="BankFeedImporter"/> do bankových výpisov.</summary>
    private async Task ImportBankAsync(string apiKey, IntegrationConnection conn, DateTime? since, IntegrationSyncRun run,
        List<string> info, List<string> errors, CancellationToken ct)
    {
        BankFeedImportResult result;
        try
        {
            var source = new FakturujBankFeed(client, apiKey, conn.ExternalCompanyId, since);
            result = await new BankFeedImporter(db, documents, _companyId, log).ImportAsync(source, _syncFrom, conn.AutoPost, ct);
        }
        catch (FakturujException ex) when (ex.Status == 404)
        {
            // Status 404 is read as the company having no bank data, and this is not reported.
            return; // firma vo fakturuj.si nemá bankové pohyby
        }
        catch (FakturujException ex)
        {
            // Listed as a message only; run.Errors is not increased.
            errors.Add("Bankové pohyby: " + ex.Message);
            return;
        }
        finally
        {
            // Runs on every path, including the early returns above.
            Reattach(run);
        }
        run.BankStatements = result.Statements;
        run.BankLines = result.Lines;
        run.BankMatched = result.Matched;
        run.BankUnmatched = result.Unmatched;
        run.BankPosted = result.Posted;
        run.Errors += result.Errors.Count;
        errors.AddRange(result.Errors);
        info.AddRange(result.Messages);
        if (result.Adopted > 0) info.Add($"Bankové pohyby priradené k riadkom už načítaných výpisov: {result.Adopted}");
    }

    /// <summary>
    /// Oprava prevzatých faktúr a dobropisov, ktorých suma sa líši od fakturuj.si, a výdavkov, ktorých
    /// dodávateľ patrí pre DPH inam než partner dokladu. Bez <paramref name="apply"/> len náhľad.
    /// </summary>
    private async Task RepairAsync(string apiKey, IntegrationConnection conn, bool apply, IntegrationSyncRun run,
        List<string> info, List<string> errors, CancellationToken ct)
    {
        var external = conn.ExternalCompanyId;
        var sources = new List<(JsonElement Json, DocumentType Type, string Key)>();
        // Repair always lists everything, whatever the cursor says.
        foreach (var i in await client.ListAsync(apiKey, external, "invoices", null, ct))
            sources.Add((i, DocumentType.Invoice, FakturujMapper.InvoiceKey(Id(i))));
        foreach (var c in await client.ListAsync(apiKey, external, "credit-notes", null, ct))
            sources.Add((c, DocumentType.CreditNote, FakturujMapper.CreditNoteKey(Id(c))));
        var expenses = await client.ListAsync(apiKey, external, "expenses", null, ct);
        foreach (var e in expenses) IndexSupplier(e);

        var differing = new List<(Document Doc, JsonElement Json, DocumentType Type, decimal Eur)>();
        foreach (var (json, type, key) in sources)
        {
            if (FakturujMapper.SourceGross(json) is not { } source) continue;
            var doc = await db.Documents.AsNoTracking().FirstOrDefaultAsync(x => x.ImportKey == key, ct);
            // Drafts and cancelled documents are never repaired.
            if (doc is null || doc.Status is DocumentStatus.Draft or DocumentStatus.Cancelled) continue;
            // Magnitudes are compared so the sign convention of credit notes does not matter. For
            // example, source -120.00 against local 119.50 gives 0.50.
            var diff = Math.Abs(source) - Math.Abs(doc.TotalGross);
            if (Math.Abs(diff) > ToleranceFor(json.Arr("items").Count))
                differing.Add((doc, json, type, Money.ToEur(diff, doc.Currency, doc.ExchangeRate)));
        }

        var wrongArea = new List<(Document Doc, JsonElement Supplier)>();
        foreach (var e in expenses)
        {
            var supplier = e.Prop("supplier") is { ValueKind: JsonValueKind.Object } s && s.Str("companyName") is not null ? s : KnownSupplier(e);
            if (supplier is not { } sup) continue;
            var key = FakturujMapper.ExpenseKey(Id(e));
            var doc = await db.Documents.AsNoTracking().FirstOrDefaultAsync(x => x.ImportKey == key, ct);
            if (doc is null || doc.Status == DocumentStatus.Cancelled) continue;
            // A document with no partner always counts as wrong area.
            if (doc.PartnerId is null || AreaOfSupplier(sup) != VatSumTypes.AreaOf(doc.PartnerCountry, doc.PartnerIcDph))
                wrongArea.Add((doc, sup));
        }

        if (differing.Count == 0 && wrongArea.Count == 0)
        {
            info.Add("Všetky prevzaté doklady zodpovedajú fakturuj.si – nie je čo opraviť");
            return;
        }
        // The preview returns here, before any write.
        if (!apply)
        {
            if (differing.Count > 0)
                info.Add($"Na opravu: {differing.Count} faktúr a dobropisov so sumou inou než vo fakturuj.si{ListSample(differing, d => d.Doc.Number)}; " +
                         SpreadSentence(differing.Sum(d => d.Eur), "doklady tu majú nižšiu sumu", "doklady tu majú vyššiu sumu"));
            if (wrongArea.Count > 0)
                info.Add($"Na opravu: {wrongArea.Count} výdavkov, ktorých dodávateľ patrí pre DPH inam než partner dokladu{ListSample(wrongArea, d => d.Doc.Number)}");
            info.Add("Náhľad – nič sa nezmenilo");
            return;
        }

        var repaired = new List<string>();
        // Each document is reloaded with tracking, together with its items and payments, inside
        // its own transaction. If it fails, the transaction is disposed without commit and the
        // loop continues with the next document.
        async Task Repair(Guid id, string number, Func<Document, Task> action)
        {
            try
            {
                await using var tx = await db.Database.BeginTransactionAsync(ct);
                var doc = await db.Documents.Include(d => d.Items).Include(d => d.Payments).FirstAsync(d => d.Id == id, ct);
                await action(doc);
                await db.SaveChangesAsync(ct);
                await tx.CommitAsync(ct);
                run.Updated++;
                repaired.Add(number);
            }
            catch (Exception ex) when (ex is ApiException or DbUpdateException or InvalidOperationException)
            {
                run.Errors++;
                errors.Add($"{number}: neopravené – {(ex is ApiException a ? a.Detail ?? a.Title : ex.Message)}");
                db.ChangeTracker.Clear();
                Reattach(run);
            }
        }
        foreach (var (doc, json, type, _) in differing)
            await Repair(doc.Id, doc.Number, d => RepairDocumentAsync(d, json, type, ct));
        foreach (var (doc, supplier) in wrongArea)
            await Repair(doc.Id, doc.Number, d => RepairExpenseAsync(d, supplier, ct));
        if (repaired.Count > 0) info.Add($"Opravené doklady: {repaired.Count}{ListSample(repaired, n => n)}");
    }

    /// <summary>Platby kartou (Stripe) z fakturuj.si sa zaevidujú na zaúčtovanej faktúre proti účtu
    /// <see cref="CardClearingAccount"/>; platba s rovnakým dátumom a sumou sa nezapíše druhýkrát.</summary>
    private async Task RecordCardPaymentsAsync(Document doc, JsonElement d, IntegrationConnection conn,
        List<string> errors, CancellationToken ct)
    {
        var payments = FakturujMapper.CardPayments(d);
        // Only posted or paid documents take card payments.
        if (payments.Count == 0 || doc.Status is not (DocumentStatus.Posted or DocumentStatus.Paid)) return;
        var entry = db.Entry(doc);
        // Payments are loaded so the duplicate check below sees the stored payments.
        if (!entry.Collection(x => x.Payments).IsLoaded) await entry.Collection(x => x.Payments).LoadAsync(ct);
        foreach (var (date, amount) in payments)
        {
            // Duplicates are matched on exact date and amount; a different amount or date is
            // recorded as a new payment.
            if (doc.Payments.Any(p => p.Method == PaymentMethod.Card && p.Date == date && p.Amount == amount)) continue;
            // Up to one cent over the remaining balance is allowed. With a total of 100.00 and
            // 60.00 paid, 40.01 is recorded and 40.02 is skipped.
            if (amount > doc.TotalGross - doc.PaidAmount + 0.01m) continue; // uhradené inak (napr. bankou)
            try
            {
                await EnsureCardClearingAsync(ct);
                await documents.AddPaymentAsync(doc, new PaymentInput(date, amount, PaymentMethod.Card), null, null, CardClearingAccount);
            }
            catch (ApiException ex)
            {
                errors.Add($"{doc.Number}: platba kartou {Money.Format(amount)} k {date:d. M. yyyy} sa nezaevidovala – {ex.Detail ?? ex.Title}");
                log.LogWarning("fakturuj.si sync of company {Company}: card payment of {Number} refused", _companyId, doc.Number);
                // The first refusal stops the remaining card payments of this document.
                return;
            }
        }
    }

    /// <summary>Partner dokladu z objektu <paramref name="property"/> (aktuálne údaje), inak zo
    /// <paramref name="snapshotProperty"/> (údaje v čase vystavenia), inak z údajov samotného dokladu.</summary>
    private async Task<Partner> PartnerForAsync(JsonElement d, string property, string snapshotProperty,
        IntegrationSyncRun run, CancellationToken ct)
    {
        static bool Named(JsonElement? o) => o is { ValueKind: JsonValueKind.Object } a && a.Str("companyName") is not null;
        var source = Named(d.Prop(property)) ? d.Prop(property)!.Value
            : Named(d.Prop(snapshotProperty)) ? d.Prop(snapshotProperty)!.Value
            : FromDocument(d, property);
        if (await UpsertPartnerAsync(source, ct)) run.Partners++;
        // An InvalidOperationException is caught by the per-item handler, so this fails only the
        // current record.
        return await FindPartnerAsync(source, ct) ?? throw new InvalidOperationException("partner upsert lost");
    }

    /// <summary>Partner zložený z polí dokladu (<c>supplierName</c>, <c>supplierIco</c>, …), inak z jeho názvu.</summary>
    private static JsonElement FromDocument(JsonElement d, string property)
    {
        var name = d.Str(property + "Name") ?? d.Str("name")
            ?? throw new ApiException(422, "Doklad bez partnera", "Doklad fakturuj.si nemá partnera.", errorCode: "fakturuj_partner_missing");
        var o = new JsonObject { ["companyName"] = name.Trim() };
        foreach (var field in new[] { "ico", "dic", "icDph", "street", "city", "postalCode", "email", "iban" })
        {
            // For example, property "supplier" and field "icDph" read "supplierIcDph".
            var value = d.Str(property + char.ToUpperInvariant(field[0]) + field[1..]);
            if (value is not null) o[field] = value;
        }
        return JsonSerializer.SerializeToElement(o);
    }

    /// <summary>Založí alebo aktualizuje partnera podľa údajov fakturuj.si; vráti true, keď sa niečo zmenilo.</summary>
    private async Task<bool> UpsertPartnerAsync(JsonElement source, CancellationToken ct)
    {
        var partner = await FindPartnerAsync(source, ct);
        var created = partner is null;
        if (partner is null)
        {
            // The code is taken before saving. Any missing name falls back to "Partner " plus this
            // code.
            partner = new Partner { CompanyId = _companyId, IsActive = true, Code = await PartnerEndpoints.NextCode(db) };
            db.Partners.Add(partner);
        }
        FakturujMapper.ApplyPartner(source, partner);
        if (string.IsNullOrWhiteSpace(partner.Name)) partner.Name = "Partner " + partner.Code;
        // Detected explicitly so the entry state below reflects what ApplyPartner changed.
        db.ChangeTracker.DetectChanges();
        var changed = created || db.Entry(partner).State == EntityState.Modified;
        if (changed) await db.SaveChangesAsync(ct);
        return changed;
    }

    /// <summary>Partner podľa ID vo fakturuj.si, potom podľa IČO, IČ DPH a nakoniec podľa názvu partnera bez IČO.</summary>
    private async Task<Partner?> FindPartnerAsync(JsonElement source, CancellationToken ct)
    {
        // The probe is filled by the same mapping used for storage, so lookups compare values in
        // their stored form.
        var probe = new Partner();
        FakturujMapper.ApplyPartner(source, probe);
        if (probe.ExternalId is { } ext
            && await db.Partners.FirstOrDefaultAsync(p => p.ExternalId == ext, ct) is { } byId)
            return byId;
        // Among several matches, active partners come first, then the lowest code.
        if (probe.Ico is { } ico
            && await db.Partners.Where(p => p.Ico == ico).OrderByDescending(p => p.IsActive).ThenBy(p => p.Code).FirstOrDefaultAsync(ct) is { } byIco)
            return byIco;
        if (probe.IcDph is { } icDph
            && await db.Partners.Where(p => p.IcDph == icDph).OrderByDescending(p => p.IsActive).ThenBy(p => p.Code).FirstOrDefaultAsync(ct) is { } byIcDph)
            return byIcDph;
        // A name match is tried only when the source has no IČO, and only against partners that
        // also have none.
        if (probe.Ico is null && probe.Name.Length > 0)
            return await db.Partners.Where(p => p.Name == probe.Name && p.Ico == null)
                .OrderByDescending(p => p.IsActive).ThenBy(p => p.Code).FirstOrDefaultAsync(ct);
        return null;
    }

    /// <summary>Tolerancia súčtu: aspoň <see cref="Tolerance"/>, pri viacerých položkách cent za položku.</summary>
    private static decimal ToleranceFor(int items) => Math.Max(Tolerance, items * 0.01m);

    /// <summary>Po vyčistení sledovaných entít pripojí záznam behu znova, aby sa jeho počítadlá uložili.</summary>
    private void Reattach(IntegrationSyncRun run)
    {
        var entry = db.Entry(run);
        // Only a detached run is reattached. Marking it Modified writes all its columns.
        if (entry.State == EntityState.Detached) entry.State = EntityState.Modified;
    }

    /// <summary>ID záznamu fakturuj.si.</summary>
    private static string Id(JsonElement e) => e.Str("_id") ?? e.Str("id")
        ?? throw new ApiException(422, "Záznam bez ID", "Záznam fakturuj.si nemá ID.", errorCode: "fakturuj_id_missing");

    private bool InRange(JsonElement e, params string[] dateProperties)
    {
        foreach (var p in dateProperties)
            if (e.Day(p) is { } day) return day >= _syncFrom;
        return true; // bez dátumu – chybu ohlási prevzatie dokladu
    }

    private static string Label(JsonElement e) =>
        e.Str("invoiceNumber") ?? e.Str("creditNoteNumber") ?? e.Str("advanceInvoiceNumber") ?? e.Str("name")
        ?? e.Str("companyName") ?? e.Str("_id") ?? e.Str("id") ?? "záznam";

    /// <summary>Druh položiek, ktorý firma vo fakturuj.si fakturuje najčastejšie (<c>SERVICE</c>/<c>GOODS</c>).</summary>
    private static string CompanyItemKind(IEnumerable<JsonElement> documents) =>
        documents.SelectMany(d => d.Arr("items")).Select(i => i.Str("itemKind"))
            .Where(k => k is "SERVICE" or "GOODS")
            .GroupBy(k => k!).OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.Ordinal)
            .Select(g => g.Key).FirstOrDefault() ?? "";

    /// <summary>
    /// Info lines come first, then at most MaxListedErrors errors. With 25 errors, 20 are listed
    /// followed by "… a ďalších 5 chýb". With no lines at all, the text says whether any counter
    /// moved.
    /// </summary>
    private static string Message(IntegrationSyncRun run, List<string> info, List<string> errors)
    {
        var lines = new List<string>(info);
        lines.AddRange(errors.Take(MaxListedErrors));
        if (errors.Count > MaxListedErrors) lines.Add($"… a ďalších {errors.Count - MaxListedErrors} chýb");
        if (lines.Count == 0)
            lines.Add(run.Created + run.Updated + run.Partners + run.BankLines == 0 ? "Bez zmien" : "Hotovo");
        return string.Join("\n", lines);
    }
}
