/*
 * Applies bulk edits to journal entries and bulk payments to documents. Each journal operation
 * validates its input, loads the entries through LoadScopeAsync, and reads the accounting closing
 * date. Account and VAT changes also look up which linked documents are VAT-locked. Every entry is
 * then checked against SkipReason or ClosedReason: the entry's tracked lines are either edited in
 * place or the entry goes into Skipped with a reason, and one SaveChangesAsync at the end stores
 * all edits together. The document operations find unpaid invoices, and each payment goes through
 * DocumentService.AddPaymentAsync one document at a time.
 */
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Infrastructure;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Closings;
using Briremex.Api.Features.Vat;

namespace Briremex.Api.Features;

/// <summary>
/// Bulk operácie nad viacerými zápismi denníka – doklady sa „označia“ v zozname/rešerši,
/// a operácia sa uplatní naraz. Zápisy v uzavretom období (IsLocked) alebo doklady v uzavretom
/// období DPH (VatLocked) sa <i>preskočia</i> – v každom prípade sa vrátia v Skipped s dôvodom,
/// nech používateľ vie, prečo sa zmena netýka aj jeho označených zápisov v tile uzavretých.
/// </summary>
public static partial class JournalBulk
{
    /// <summary>Text, ktorým sa označuje vyrovnanie saldokontného rozdielu.</summary>
    public const string SettlementNote = "Vyrovnanie saldokontného rozdielu";

    /// <summary>Označenie zápisu: číslo dokladu, inak ID- a poradové číslo zápisu.</summary>
    public static string Label(JournalEntry e) => e.DocumentNumber ?? $"ID-{e.Number}";
    /// <summary>
    /// Trims the value and turns null, empty or whitespace-only input into null, so a blank field
    /// counts as not entered or clears a value.
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>Načíta spracovávané zápisy podľa spoločného výberu: označené (ID), aktuálne filtrované
    /// zobrazenie (presne to, čo je vidieť v zozname vrátane horizontu), resp. celý denník.</summary>
    public static async Task<List<JournalEntry>> LoadScopeAsync(AppDbContext db, JournalScope scope)
    {
        // A missing mode defaults to "marked", and matching ignores case and surrounding spaces,
        // so " Displayed " selects the filtered view.
        var mode = (scope.Mode ?? "marked").Trim().ToLowerInvariant();
        // Lines are included because every bulk operation reads or edits the lines of the loaded
        // entries.
        IQueryable<JournalEntry> q = db.JournalEntries.Include(x => x.Lines);
        switch (mode)
        {
            case "marked":
                var ids = scope.EntryIds ?? new List<Guid>();
                // An empty selection is rejected with an error instead of quietly changing
                // nothing.
                if (ids.Count == 0) throw ApiException.BadRequest("Nie sú označené žiadne doklady.");
                q = q.Where(x => ids.Contains(x.Id));
                break;
            case "displayed":
                // Applies the same filter object the listing uses, so the scope matches the rows
                // the user sees.
                q = scope.Filter.Apply(q);
                break;
            case "all":
                // "all" adds no condition and loads the whole journal.
                break;
            default:
                throw ApiException.BadRequest("Neznámy rozsah dokladov: " + scope.Mode + ".");
        }
        // Ordering by date and then number makes the Skipped lists follow journal order.
        return await q.OrderBy(x => x.Date).ThenBy(x => x.Number).ToListAsync();
    }

    private static async Task<HashSet<Guid>> VatLockedDocumentsAsync(AppDbContext db, IEnumerable<JournalEntry> entries)
    {
        // Several entries can point to one document, so ids are deduplicated before the query.
        var ids = entries.Where(e => e.DocumentId != null).Select(e => e.DocumentId!.Value).Distinct().ToList();
        // With no linked documents the database query is skipped.
        if (ids.Count == 0) return new HashSet<Guid>();
        // Only the ids of VAT-locked documents come back; callers test membership in this set.
        return (await db.Documents.Where(d => ids.Contains(d.Id) && d.VatLocked).Select(d => d.Id).ToListAsync()).ToHashSet();
    }

    /// <summary>Filter účtu: s bodkou = presne tento účet, inak všetky účty začínajúce filtrom.</summary>
    private static bool AccountMatches(string lineAccount, string filter)
        => filter.Contains('.') ? lineAccount == filter : lineAccount.StartsWith(filter, StringComparison.Ordinal);

    /// <summary>
    /// The entry's own IsLocked flag wins; the closing date is compared inclusively, so with
    /// lockedThrough 31.12. an entry dated 31.12. is closed and one dated 1.1. is not. With no
    /// closing date, only the flag counts.
    /// </summary>
    private static string? ClosedReason(JournalEntry e, DateOnly? lockedThrough)
    {
        if (e.IsLocked) return "Zápis je v uzavretom období.";
        if (lockedThrough is { } d && e.Date <= d) return $"Zápis je v uzavretom období (uzávierka účtovníctva do {d:d. M. yyyy}).";
        return null;
    }

    /// <summary>Zápis vylúčený z bulk operácie sám osebe: uzavreté obdobie, stornovaný doklad (jeho storno
    /// zostáva ako stopa) alebo samotné storno zápis (protizápis k stornovanému – nemení sa). Vrátané v
    /// Skipped s dôvodom – aby zmena v rozsahu ID- verne zodpovedala tomu, čo používateľ vidí označené.</summary>
    private static string? SkipReason(JournalEntry e, DateOnly? lockedThrough)
    {
        // A closed period is checked first, so a cancelled entry in a closed period is reported
        // with the closing reason.
        var closed = ClosedReason(e, lockedThrough);
        if (closed != null) return closed;
        if (e.CancelledByEntryId != null)
            return "Zápis je stornovaný – zostáva v denníku ako stopa spolu so svojím stornom.";
        if (JournalEntryRules.IsStorno(e))
            return "Storno zápis je protizápisom stornovaného zápisu – nemení sa.";
        return null;
    }

    // ================================================================================
    //  Zmena účtu
    // ================================================================================

    public static async Task<BulkResultDto> ChangeAccountAsync(AppDbContext db, ChangeAccountInput input)
    {
        // Both accounts are normalised first, so surrounding spaces don't affect matching or the
        // equality check.
        var oldAcc = N(input.OldAccount);
        var newAcc = N(input.NewAccount);
        // Errors are collected per field and thrown together, so the user sees every problem at
        // once.
        var errors = new Dictionary<string, string[]>();
        if (oldAcc == null) errors["oldAccount"] = new[] { "Zadajte pôvodný účet." };
        if (newAcc == null) errors["newAccount"] = new[] { "Zadajte nový účet." };
        else if (!await db.Accounts.AnyAsync(a => a.Number == newAcc && a.IsActive))
            errors["newAccount"] = new[] { $"Účet {newAcc} nie je v účtovom rozvrhu (alebo je neaktívny)." };
        // This check runs after the chart lookup and replaces any earlier newAccount message when
        // both accounts are the same.
        if (oldAcc != null && oldAcc == newAcc)
            errors["newAccount"] = new[] { "Nový účet je rovnaký ako pôvodný." };
        if (errors.Count > 0) throw ApiException.Validation(errors);

        // Input is validated before anything is loaded, so an invalid request never reads the
        // journal.
        var entries = await LoadScopeAsync(db, input.Scope);
        // VAT-locked documents are looked up once for all loaded entries rather than per entry.
        var vatLocked = await VatLockedDocumentsAsync(db, entries);
        var lockedThrough = await AccountingClosings.LockedThroughAsync(db);
        var result = new BulkResultDto(0, 0, new List<BulkSkipped>());
        int changedEntries = 0, changedLines = 0;

        foreach (var e in entries)
        {
            // Matching here is exact, unlike the prefix matching of AccountMatches used by the
            // other operations.
            var hit = e.Lines.Where(l => l.AccountNumber == oldAcc).ToList();
            // Entries without the old account are neither changed nor listed as skipped.
            if (hit.Count == 0) continue;
            var skip = SkipReason(e, lockedThrough);
            // The VAT lock is checked only when no other reason applies, so each skipped entry
            // carries exactly one reason.
            if (skip == null && e.DocumentId is { } docId && vatLocked.Contains(docId))
                skip = "Doklad je v uzavretom období DPH.";
            if (skip != null) { result.Skipped.Add(new BulkSkipped(e.Id, e.Number, e.DocumentNumber, skip)); continue; }
            // newAcc can't be null here, because validation rejected a missing new account.
            foreach (var l in hit) l.AccountNumber = newAcc!;
            changedEntries++;
            changedLines += hit.Count;
        }
        // One save stores every changed line together after the whole loop.
        await db.SaveChangesAsync();
        // The counters are copied into the result, which already holds the collected Skipped list.
        return result with { Entries = changedEntries, Lines = changedLines };
    }

    // ================================================================================
    //  Hromadná zmena podpisov (Zaevidoval / Zaúčtoval / Schválil) mimo uzavretého obdobia
    // ================================================================================

    public static async Task<BulkResultDto> SetSignaturesAsync(AppDbContext db, SignaturesInput input)
    {
        // At least one of the three flags must be set; otherwise nothing would change.
        if (!input.SetRecordedBy && !input.SetPostedBy && !input.SetApprovedBy)
            throw ApiException.BadRequest("Označte aspoň jedno z polí Zaevidoval / Zaúčtoval / Schválil.");
        var entries = await LoadScopeAsync(db, input.Scope);
        var lockedThrough = await AccountingClosings.LockedThroughAsync(db);
        var result = new BulkResultDto(0, 0, new List<BulkSkipped>());
        int changed = 0;
        foreach (var e in entries)
        {
            // Only the closed-period check applies here, so cancelled and storno entries still get
            // new signatures.
            var skip = ClosedReason(e, lockedThrough);
            if (skip != null) { result.Skipped.Add(new BulkSkipped(e.Id, e.Number, e.DocumentNumber, skip)); continue; }
            // The flag decides whether a field is written; a blank value with the flag set clears
            // the signature through N.
            if (input.SetRecordedBy) e.RecordedBy = N(input.RecordedBy);
            if (input.SetPostedBy) e.PostedBy = N(input.PostedBy);
            if (input.SetApprovedBy) e.ApprovedBy = N(input.ApprovedBy);
            // Every processed entry is counted, even when the new value equals the old one.
            changed++;
        }
        await db.SaveChangesAsync();
        // Signatures belong to the entry, so the line count stays at zero.
        return result with { Entries = changed };
    }

    // ================================================================================
    //  Hromadná zmena SZČP (stredisko / zákazka / činnosť / pracovník)
    // ================================================================================

    public static async Task<BulkResultDto> ChangeSzcpAsync(AppDbContext db, SzcpChangeInput input)
    {
        // Rejects a request where none of the four dimensions is selected.
        if (!input.SetCostCenter && !input.SetProject && !input.SetActivity && !input.SetEmployee)
            throw ApiException.BadRequest("Označte aspoň jednu položku SZČP (stredisko, zákazka, činnosť, pracovník).");
        // The four requested ids are checked as one combination, whatever flags are set.
        var szcpError = await Szcp.ValidateIdsAsync(db, [(input.CostCenterId, input.ProjectId, input.ActivityId, input.EmployeeId)]);
        if (szcpError != null) throw ApiException.BadRequest(szcpError);
        // An empty account filter means every line of the entry is affected.
        var account = N(input.Account);
        var entries = await LoadScopeAsync(db, input.Scope);
        var lockedThrough = await AccountingClosings.LockedThroughAsync(db);
        var result = new BulkResultDto(0, 0, new List<BulkSkipped>());
        int changedEntries = 0, changedLines = 0;

        foreach (var e in entries)
        {
            // With a filter, a value containing a dot matches one account exactly; otherwise it
            // matches as a prefix, so "5" covers 501 and 518.
            var hit = e.Lines.Where(l => account == null || AccountMatches(l.AccountNumber, account)).ToList();
            // Entries with no matching line are ignored before skip reasons are checked, so they
            // don't appear in Skipped.
            if (hit.Count == 0) continue;
            var skip = SkipReason(e, lockedThrough);
            if (skip != null) { result.Skipped.Add(new BulkSkipped(e.Id, e.Number, e.DocumentNumber, skip)); continue; }

            // Counts only lines where at least one dimension really changed value.
            int lineChanges = 0;
            foreach (var l in hit)
            {
                bool changed = false;
                // With OnlyEmpty a dimension is written only where it is still null; the
                // inequality check keeps identical values from being counted. A null requested id
                // clears the dimension when OnlyEmpty is off.
                if (input.SetCostCenter && (!input.OnlyEmpty || l.CostCenterId == null)
                    && l.CostCenterId != input.CostCenterId) { l.CostCenterId = input.CostCenterId; changed = true; }
                if (input.SetProject && (!input.OnlyEmpty || l.ProjectId == null)
                    && l.ProjectId != input.ProjectId) { l.ProjectId = input.ProjectId; changed = true; }
                if (input.SetActivity && (!input.OnlyEmpty || l.ActivityId == null)
                    && l.ActivityId != input.ActivityId) { l.ActivityId = input.ActivityId; changed = true; }
                if (input.SetEmployee && (!input.OnlyEmpty || l.EmployeeId == null)
                    && l.EmployeeId != input.EmployeeId) { l.EmployeeId = input.EmployeeId; changed = true; }
                if (changed) lineChanges++;
            }
            // An entry counts as changed only if at least one of its lines changed.
            if (lineChanges > 0) { changedEntries++; changedLines += lineChanges; }
        }
        await db.SaveChangesAsync();
        return result with { Entries = changedEntries, Lines = changedLines };
    }

    // ================================================================================
    //  Hromadná zmena typu sumy DPH a oddielu KV (položky riadkov zápisu)
    // ================================================================================

    public static async Task<BulkResultDto> ChangeVatSumTypeAsync(AppDbContext db, VatSumTypeChangeInput input)
    {
        var errors = new Dictionary<string, string[]>();
        // The error is attached to setVatSumType when neither part is selected.
        if (!input.SetVatSumType && !input.SetKvSection)
            errors["setVatSumType"] = new[] { "Vyberte, čo sa má zmeniť: typ sumy alebo oddiel KV." };
        // The Normalize helpers return the normalised value and add any validation error into the
        // same dictionary under the given field name.
        string? code = input.SetVatSumType ? VatSumTypes.NormalizeJournal(input.VatSumType, "vatSumType", errors) : null;
        string? section = input.SetKvSection ? VatSumTypes.NormalizeKvSection(input.KvSection, "kvSection", errors) : null;
        if (errors.Count > 0) throw ApiException.Validation(errors);
        // When both are set, the pair is checked for compatibility before any entry is loaded.
        if (input.SetVatSumType && input.SetKvSection) VatSumTypes.EnsureCompatible(code, section, "Hromadná zmena");

        var account = N(input.Account);
        var entries = await LoadScopeAsync(db, input.Scope);
        var vatLocked = await VatLockedDocumentsAsync(db, entries);
        var lockedThrough = await AccountingClosings.LockedThroughAsync(db);
        var result = new BulkResultDto(0, 0, new List<BulkSkipped>());
        int changedEntries = 0, changedLines = 0;

        foreach (var e in entries)
        {
            // The account filter works the same way as in the cost-centre change: a dot means
            // exact, otherwise prefix.
            var hit = e.Lines.Where(l => account == null || AccountMatches(l.AccountNumber, account)).ToList();
            if (hit.Count == 0) continue;
            var skip = SkipReason(e, lockedThrough);
            // Entries whose document lies in a closed VAT period are skipped, with the other
            // reasons taking priority.
            if (skip == null && e.DocumentId is { } docId && vatLocked.Contains(docId))
                skip = "Doklad je v uzavretom období DPH.";
            if (skip != null) { result.Skipped.Add(new BulkSkipped(e.Id, e.Number, e.DocumentNumber, skip)); continue; }

            // rowSkip keeps the first reason a line was refused; later refused lines in the same
            // entry don't replace it.
            int lineChanges = 0; string? rowSkip = null;
            var audit = new List<string>();
            foreach (var l in hit)
            {
                // A part that isn't being set, or is already filled while OnlyEmpty is on, keeps
                // its current value, so the line's resulting pair can mix new and old values.
                var newType = input.SetVatSumType && (!input.OnlyEmpty || l.VatSumType == null) ? code : l.VatSumType;
                var newSection = input.SetKvSection && (!input.OnlyEmpty || l.KvSection == null) ? section : l.KvSection;
                // Lines whose type and section would stay the same are skipped, so they are
                // neither audited nor counted.
                if (newType == l.VatSumType && newSection == l.KvSection) continue;
                // The combination is checked per line, because when only one part changes, the
                // other comes from the existing line and may not fit.
                var reason = VatSumTypes.MismatchReason(newType, newSection);
                // A refused line stays unchanged, while the remaining lines of the same entry are
                // still processed.
                if (reason != null) { rowSkip ??= reason; continue; }
                // Builds one readable line per changed row, with "–" for an empty value, for
                // example "2. 343: typ sumy – → X, KV – → Y".
                audit.Add($"{l.LineNo}. {l.AccountNumber}: typ sumy {l.VatSumType ?? "–"} → {newType ?? "–"}, KV {l.KvSection ?? "–"} → {newSection ?? "–"}");
                l.VatSumType = newType;
                l.KvSection = newSection;
                lineChanges++;
            }
            if (lineChanges > 0)
            {
                changedEntries++;
                changedLines += lineChanges;
                // One audit record per entry combines all its changed lines into a single
                // semicolon-joined value.
                db.Audit("Modified", "JournalEntry", e.Id.ToString(), Label(e), new Dictionary<string, string>
                {
                    ["VatSumType"] = string.Join("; ", audit),
                }, e.CompanyId);
            }
            // An entry can be both counted as changed and listed in Skipped; the message then
            // notes that its other lines were changed.
            if (rowSkip != null)
                result.Skipped.Add(new BulkSkipped(e.Id, e.Number, e.DocumentNumber,
                    $"Riadok zápisu{(lineChanges > 0 ? " (ostatné riadky zmenené)" : "")}: {rowSkip}."));
        }
        await db.SaveChangesAsync();
        return result with { Entries = changedEntries, Lines = changedLines };
    }

    // ================================================================================
    //  Úprava rozúčtovacieho kľúča vybraných zápisov
    // ================================================================================

    /// <summary>Rozdelí sumu medzi kľúča tak, aby % z kľúča dali celé centy presne a súčet zostal rovný
    /// pôvodnej sume (zvyšok s nečistotou percent ide na posledný kľúč).</summary>
    public static List<decimal> SplitAmount(decimal amount, IReadOnlyList<SplitKeyItem> key)
    {
        // Returns one share per key item, in key order, so callers can index shares by key
        // position.
        var parts = new List<decimal>(key.Count);
        decimal assigned = 0m;
        for (int i = 0; i < key.Count; i++)
        {
            // Every share but the last is computed from its percentage, and the last takes what is
            // left, so the shares add up to the amount; for 200 with 50/30/20 the parts are 100,
            // 60 and 200 − 160 = 40.
            decimal p = i == key.Count - 1
                ? Money.R2(amount - assigned) // posled nie v poradí (číslovanie), ale v kľúči (kde stojí stredisko)
                : Money.R2(amount * key[i].Percent / 100m);
            parts.Add(p);
            assigned += p;
        }
        return parts;
    }

    public static async Task<BulkResultDto> SplitAsync(AppDbContext db, SplitInput input)
    {
        // Account filters are normalised, blanks dropped and duplicates removed before validation.
        var accounts = (input.Accounts ?? new List<string>()).Select(N).Where(a => a != null).Select(a => a!).Distinct().ToList();
        var errors = new Dictionary<string, string[]>();
        if (accounts.Count == 0) errors["accounts"] = new[] { "Zadajte aspoň jeden účet, ktorého riadky sa majú rozúčtovať." };
        var key = input.Key ?? new List<SplitKeyItem>();
        // The key checks form a chain, so only the first failing rule is reported.
        if (key.Count == 0) errors["key"] = new[] { "Zadajte rozúčtovací kľúč (strediská s percentami)." };
        else if (key.Any(k => k.Percent <= 0m)) errors["key"] = new[] { "Percento každého strediska musí byť kladné." };
        else if (Math.Abs(key.Sum(k => k.Percent) - 100m) > 0.001m)
            errors["key"] = new[] { $"Percentá musia dať spolu 100 % (zadané {key.Sum(k => k.Percent):0.##} %)." };
        else if (key.Select(k => k.CostCenterId).Distinct().Count() != key.Count)
            errors["key"] = new[] { "Každé stredisko môže byť v kľúči iba raz." };
        if (errors.Count > 0) throw ApiException.Validation(errors);
        // Each cost centre in the key is validated alone, as a combination with no project,
        // activity or employee.
        var szcpError = await Szcp.ValidateIdsAsync(db, key.Select(k => (CostCenterId: (Guid?)k.CostCenterId,
            (Guid?)null, (Guid?)null, (Guid?)null)));
        if (szcpError != null) throw ApiException.BadRequest(szcpError);

        var entries = await LoadScopeAsync(db, input.Scope);
        var lockedThrough = await AccountingClosings.LockedThroughAsync(db);
        var result = new BulkResultDto(0, 0, new List<BulkSkipped>());
        int changedEntries = 0, createdLines = 0;

        foreach (var e in entries)
        {
            // Only lines without a cost centre and with a nonzero debit or credit are split, so
            // lines already assigned to a cost centre or zero lines stay as they are.
            var hit = e.Lines.Where(l => l.CostCenterId == null && (l.Debit != 0m || l.Credit != 0m)
                && accounts.Any(a => AccountMatches(l.AccountNumber, a))).ToList();
            if (hit.Count == 0) continue;
            var skip = SkipReason(e, lockedThrough);
            if (skip != null) { result.Skipped.Add(new BulkSkipped(e.Id, e.Number, e.DocumentNumber, skip)); continue; }

            // Lines are rebuilt in their LineNo order, so each split line's parts take the
            // original line's place in the entry.
            var originals = e.Lines.OrderBy(l => l.LineNo).ToList();
            var newLines = new List<JournalLine>();
            foreach (var l in originals)
            {
                if (!hit.Contains(l)) { newLines.Add(l); continue; }
                // Debit and credit are split separately with the same key, so each part keeps the
                // same proportions on both sides.
                var debits = SplitAmount(l.Debit, key);
                var credits = SplitAmount(l.Credit, key);
                for (int i = 0; i < key.Count; i++)
                {
                    // Parts that are zero on both sides are dropped; a debit-only line still
                    // yields one line per key item as long as its debit part is nonzero.
                    if (debits[i] == 0m && credits[i] == 0m) continue;
                    // Each new line copies every other attribute of the original line and differs
                    // only in amounts and cost centre.
                    newLines.Add(new JournalLine
                    {
                        JournalEntryId = e.Id,
                        AccountNumber = l.AccountNumber,
                        Debit = debits[i],
                        Credit = credits[i],
                        PartnerId = l.PartnerId,
                        Text = l.Text,
                        VatRateCode = l.VatRateCode,
                        CostCenterId = key[i].CostCenterId,
                        ProjectId = l.ProjectId,
                        ActivityId = l.ActivityId,
                        EmployeeId = l.EmployeeId,
                        VatSumType = l.VatSumType,
                        KvSection = l.KvSection,
                    });
                    createdLines++;
                }
                // The original line is removed once its parts have been created.
                db.JournalLines.Remove(l);
            }
            e.Lines.Clear();
            int no = 1;
            foreach (var l in newLines)
            {
                l.LineNo = no++;
                e.Lines.Add(l);
                // Nové riadky, ktoré EF ešte nesleduje, explicitne pridáme do kontextu.
                if (db.Entry(l).State == Microsoft.EntityFrameworkCore.EntityState.Detached)
                    db.JournalLines.Add(l);
            }
            // An entry counts as changed once any of its lines has been split.
            changedEntries++;
        }
        await db.SaveChangesAsync();
        // Lines reports the number of lines created, not the net change after the removed
        // originals.
        return result with { Entries = changedEntries, Lines = createdLines };
    }

    // ================================================================================
    //  Vyrovnanie saldokontného rozdielu
    // ================================================================================

    /// <summary>Typy dokladov, ktorých saldo sa vyrovnáva pri vyrovnaní saldokontného rozdielu.</summary>
    private static readonly DocumentType[] SettleTypes =
        { DocumentType.IssuedInvoice, DocumentType.ReceivedInvoice };

    /// <summary>
    /// The remaining amount is gross total minus paid amount, and it is negative for an overpaid
    /// document.
    /// </summary>
    private static OpenDocumentDto ToOpen(Document d)
        => new(d.Id, d.Type, d.Number, d.Status, d.PartnerId, d.PartnerName, d.IssueDate, d.DueDate, d.Currency,
            d.TotalGross, d.PaidAmount, Money.R2(d.TotalGross - d.PaidAmount), d.VatLocked, d.VariableSymbol);

    /// <summary>Nevybavené peňažné doklady v ponuke v rešerši štýle (vyrovnanie saldokontného rozdielu).</summary>
    public static async Task<List<OpenDocumentDto>> OpenDocumentsAsync(AppDbContext db,
        Guid? partnerId, DocumentType? type, string? side, string? search)
    {
        // Keeps posted or issued documents whose total differs from the paid amount, leaving out
        // proformas and cash documents that have a ConvertedToId.
        IQueryable<Document> q = db.Documents.AsNoTracking()
            .Where(d => (d.Status == DocumentStatus.Posted || d.Status == DocumentStatus.Issued)
                && d.TotalGross != d.PaidAmount
                && d.Type != DocumentType.IssuedProforma
                && !((d.Type == DocumentType.CashReceipt || d.Type == DocumentType.CashExpense) && d.ConvertedToId != null));
        // Each optional filter narrows the query only when it is given.
        if (partnerId != null) q = q.Where(d => d.PartnerId == partnerId);
        if (type != null) q = q.Where(d => d.Type == type);
        // Only "receivables" and "payables" narrow by side; any other value is ignored.
        if (side == "receivables") q = q.Where(d => d.Type == DocumentType.IssuedInvoice || d.Type == DocumentType.CashReceipt);
        else if (side == "payables") q = q.Where(d => d.Type == DocumentType.ReceivedInvoice || d.Type == DocumentType.CashExpense);
        if (!string.IsNullOrWhiteSpace(search))
        {
            // The search text is normalised with SearchText.Normalize and matched as a substring
            // of the stored SearchKey.
            var s = SearchText.Normalize(search);
            q = q.Where(d => d.SearchKey.Contains(s));
        }
        // At most 500 rows come back, ordered by partner, due date and number.
        var rows = await q.OrderBy(d => d.PartnerName).ThenBy(d => d.DueDate).ThenBy(d => d.Number).Take(500).ToListAsync();
        return rows.Select(ToOpen).ToList();
    }

    /// <summary>Zaúčtované doklady so zostatkom na úhradu najviac <paramref name="maxDifference"/> (v EUR);
    /// <paramref name="track"/> = načítané na zápis, s úhradami a položkami.</summary>
    private static async Task<List<Document>> SettleCandidatesAsync(AppDbContext db,
        decimal maxDifference, Guid? partnerId, bool track)
    {
        // A zero or negative limit is rejected before any query runs.
        if (maxDifference <= 0m) throw ApiException.BadRequest("Najväčší rozdiel musí byť kladný.");
        // The database filter picks invoices of the settled types that are not fully paid; the
        // amount limit is applied afterwards in memory.
        IQueryable<Document> q = db.Documents.Where(d => SettleTypes.Contains(d.Type)
            && (d.Status == DocumentStatus.Posted || d.Status == DocumentStatus.Issued)
            && d.TotalGross != d.PaidAmount);
        if (partnerId != null) q = q.Where(d => d.PartnerId == partnerId);
        // For settlement the documents are tracked with items and payments, since AddPaymentAsync
        // edits them; the preview reads them without tracking.
        q = track ? q.Include(d => d.Items).Include(d => d.Payments) : q.AsNoTracking();
        var rows = await q.OrderBy(d => d.PartnerName).ThenBy(d => d.Number).ToListAsync();
        // Overpaid documents are dropped, and the remaining amount is converted to EUR before the
        // comparison, so with a limit of 1 a document with 0.80 EUR left qualifies and one with
        // 1.20 EUR does not.
        return rows.Where(d => d.TotalGross - d.PaidAmount > 0m
                && Money.ToEur(d.TotalGross - d.PaidAmount, d.Currency, d.ExchangeRate) <= maxDifference)
            .ToList();
    }

    /// <summary>Vyrovnanie saldokontného rozdielu: zostatok každého vyhovujúceho dokladu sa uhradí
    /// k dátumu proti účtu nákladov (pohľadávky, 548) alebo výnosov (záväzky, 648).</summary>
    public static async Task<SettleResultDto> SettleDifferencesAsync(AppDbContext db, DocumentService docs, SettleInput input)
    {
        // Both offset accounts must be active chart accounts, even if the candidates only need one
        // of them.
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToListAsync();
        foreach (var acc in new[] { input.ExpenseAccount, input.RevenueAccount })
            if (!accounts.Contains(acc)) throw ApiException.BadRequest($"Účet {acc} nie je v účtovom rozvrhu.");
        var items = new List<SettleResultEntry>();
        // Candidates are loaded with tracking, so payments can be added to them.
        foreach (var d in await SettleCandidatesAsync(db, input.MaxDifference, input.PartnerId, true))
        {
            var remaining = Money.R2(d.TotalGross - d.PaidAmount);
            // Issued invoices are settled against the expense account and received invoices
            // against the revenue account.
            var account = d.Type == DocumentType.IssuedInvoice ? input.ExpenseAccount : input.RevenueAccount;
            // The whole remaining amount is paid on the chosen date using the Offset method.
            await docs.AddPaymentAsync(d, new PaymentInput(input.Date, remaining, PaymentMethod.Offset, null, null),
                null, null, account, true);
            // The payment just added is found by date and amount; the last match is used to read
            // its journal entry id.
            var entryId = d.Payments.Where(p => p.Date == input.Date && p.Amount == remaining)
                .Select(p => p.JournalEntryId).LastOrDefault();
            // Without a journal entry the reported number is 0.
            var number = entryId is { } eid
                ? await db.JournalEntries.Where(e => e.Id == eid).Select(e => e.Number).FirstOrDefaultAsync() : 0;
            // A missing journal entry is stored as Guid.Empty, and the amount is reported in EUR.
            items.Add(new SettleResultEntry(entryId ?? Guid.Empty, number, d.PartnerId, d.PartnerName, 1,
                Money.ToEur(remaining, d.Currency, d.ExchangeRate)));
        }
        // The first count includes only documents whose payment got a journal entry; the second
        // counts every settled document.
        return new SettleResultDto(items.Count(i => i.EntryId != Guid.Empty), items.Count,
            Money.R2(items.Sum(i => i.Amount)), items);
    }

    /// <summary>Náhľad vyrovnateľných dokladov pre dialóg (bez zápisu).</summary>
    public static async Task<List<OpenDocumentDto>> SettlePreviewAsync(AppDbContext db,
        decimal maxDifference, Guid? partnerId)
        => (await SettleCandidatesAsync(db, maxDifference, partnerId, false)).Select(ToOpen).ToList();

    // ================================================================================
    //  Hromadná úhrada dokladov
    // ================================================================================

    /// <summary>Hromadná úhrada: každý vybraný doklad sa doplatí v celej zostávajúcej sume; doklady,
    /// ktoré sa uhradiť nedajú, sa vrátia vo Failed s dôvodom.</summary>
    public static async Task<PayDocumentsResultDto> PayDocumentsAsync(
        AppDbContext db, DocumentService docs, PayDocumentsInput input)
    {
        // A null or empty list is rejected before any document is loaded.
        if (input.DocumentIds == null || input.DocumentIds.Count == 0)
            throw ApiException.BadRequest("Vyberte aspoň jeden doklad na úhradu.");
        var failed = new List<PayFailure>();
        int paid = 0;
        decimal total = 0m;
        // Duplicate ids are collapsed, so a document is paid at most once per call.
        foreach (var id in input.DocumentIds.Distinct())
        {
            // Each document is loaded with items and payments, because AddPaymentAsync works on
            // them.
            var d = await db.Documents.Include(x => x.Items).Include(x => x.Payments).FirstOrDefaultAsync(x => x.Id == id);
            // A missing document has no number, so "?" stands in its place in the failure list.
            if (d == null) { failed.Add(new PayFailure(id, "?", "Doklad neexistuje.")); continue; }
            var remaining = Money.R2(d.TotalGross - d.PaidAmount);
            // Documents that are fully paid or overpaid are reported as already paid.
            if (remaining <= 0m) { failed.Add(new PayFailure(id, d.Number, "Doklad je už uhradený.")); continue; }
            // Only ApiException is caught, so one refused payment doesn't stop the remaining
            // documents.
            try
            {
                await docs.AddPaymentAsync(d, new PaymentInput(input.Date, remaining, input.Method, null, null), null, null, null, true);
                paid++;
                // The total is summed in EUR across currencies.
                total += Money.ToEur(remaining, d.Currency, d.ExchangeRate);
            }
            catch (ApiException ex)
            {
                // The failure reason is the exception's Detail, or its Title when Detail is null.
                failed.Add(new PayFailure(id, d.Number, ex.Detail ?? ex.Title));
            }
        }
        return new PayDocumentsResultDto(paid, total, failed);
    }
}
