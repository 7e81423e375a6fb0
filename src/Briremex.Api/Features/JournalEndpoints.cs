/*
 * Exposes the HTTP endpoints for compound general-journal entries (multi-line debit/credit
 * postings) and enforces the rules for creating, correcting, deleting and reversing them. Handlers
 * resolve the current company and then either call CreateAsync, UpdateAsync and DeleteAsync here
 * or hand bulk work to JournalBulk. Every write runs ValidateAsync first, then fills the entity
 * through ApplyHeaderAsync and ApplyLines, and calls EnsureVatPeriodOpenAsync to block changes
 * that fall into a locked VAT closing. Update, delete and cancel all refuse entries that carry a
 * DocumentId; those must be handled through the document. Responses are built by ToDto from an
 * account-name dictionary and the SZCP code lists, which are loaded again on each request.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Zložené zápisy všeobecného denníka – MD/D vo viacerých riadkoch.</summary>
public static class JournalEndpoints
{
    /// <summary>
    /// Registers every route under /journal on the given group. Each handler depends on the
    /// request-scoped AppDbContext and company context that the endpoint infrastructure injects.
    /// </summary>
    public static void MapJournal(this RouteGroupBuilder g)
    {
        var group = g.MapGroup("/journal");
        group.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            // Applies the query-string filter before counting and paging, so the total and the
            // page come from the same filtered set. Lines are loaded eagerly because ToDto orders
            // and sums them.
            var query = JournalFilter.FromRequest(req).Apply(db.JournalEntries.Include(x => x.Lines).AsQueryable());
            // Runs the count before Skip/Take, so the total is the full number of matches that the
            // client needs for page navigation.
            var total = await query.CountAsync();
            // Sorts newest date first and, within one date, higher number first. A deterministic
            // order is needed so that Skip/Take pages neither overlap nor skip rows.
            var items = await query.OrderByDescending(x => x.Date).ThenByDescending(x => x.Number)
                .Skip(q.Skip).Take(q.Take).ToListAsync();
            // Názvy účtov a číselníky pri CÚ/projekt/útvar/zamestnanec dopĺňa server.
            var names = await db.Accounts.ToDictionaryAsync(a => a.Number, a => a.Name);
            var szcp = await SzcpCodes.LoadAsync(db);
            // Only the entries on the current page are passed to the classifier, and it runs
            // before ToDto reads them.
            await JournalEnrichment.ClassifyAllAsync(db, items);
            // PCÚ a obdobie DPH dokladov, z ktorých zápisy vznikli.
            var vat = await JournalVatInfo.LoadAsync(db, items);
            // Paged carries the mapped page, the filtered total, the requested page number and the
            // page size.
            return Results.Ok(new Paged<JournalEntryDto>(
                items.Select(x => ToDto(x, names, szcp, vat)).ToList(), total, q.Page, q.Take));
        }).Produces<Paged<JournalEntryDto>>();

        // Bulk operations live under /journal/bulk. Each one requires a company and delegates all
        // of its work to JournalBulk.
        var bulk = group.MapGroup("/bulk");
        bulk.MapGet("/open-documents", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A partnerId or type that cannot be parsed becomes null instead of a validation
            // error. Type parsing ignores case, and side and search pass their first value or
            // null.
            return Results.Ok(await JournalBulk.OpenDocumentsAsync(db,
                Guid.TryParse(req.Query["partnerId"], out var p) ? p : null,
                Enum.TryParse<DocumentType>(req.Query["type"], true, out var t) ? t : null,
                req.Query["side"].FirstOrDefault(),
                req.Query["search"].FirstOrDefault()));
        }).Produces<List<OpenDocumentDto>>();
        bulk.MapGet("/settle-differences/preview", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Parses with the invariant culture, so "0.10" is read as 0.10 whatever the server
            // locale is. A missing or unparsable value falls back to 0.05.
            var max = decimal.TryParse(req.Query["maxDifference"], System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture, out var m) ? m : 0.05m;
            return Results.Ok(await JournalBulk.SettlePreviewAsync(db, max,
                Guid.TryParse(req.Query["partnerId"], out var p) ? p : null));
        }).Produces<List<OpenDocumentDto>>();
        bulk.MapPost("/change-account", async (ChangeAccountInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await JournalBulk.ChangeAccountAsync(db, input));
        }).Produces<BulkResultDto>();
        bulk.MapPost("/signatures", async (SignaturesInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await JournalBulk.SetSignaturesAsync(db, input));
        }).Produces<BulkResultDto>();
        bulk.MapPost("/szcp", async (SzcpChangeInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await JournalBulk.ChangeSzcpAsync(db, input));
        }).Produces<BulkResultDto>();
        bulk.MapPost("/vat-sum-type", async (VatSumTypeChangeInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await JournalBulk.ChangeVatSumTypeAsync(db, input));
        }).Produces<BulkResultDto>();
        bulk.MapPost("/split", async (SplitInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await JournalBulk.SplitAsync(db, input));
        }).Produces<BulkResultDto>();
        // The settle and pay operations also receive DocumentService, which is passed straight
        // through to JournalBulk.
        bulk.MapPost("/settle-differences", async (SettleInput input, AppDbContext db, DocumentService docs, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await JournalBulk.SettleDifferencesAsync(db, docs, input));
        }).Produces<SettleResultDto>();
        bulk.MapPost("/pay-documents", async (PayDocumentsInput input, AppDbContext db, DocumentService docs, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(await JournalBulk.PayDocumentsAsync(db, docs, input));
        }).Produces<PayDocumentsResultDto>();

        group.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            // Loads the entry together with its lines; an unknown id produces NotFound.
            var e = await db.JournalEntries.Include(x => x.Lines).FirstOrDefaultAsync(x => x.Id == id)
                    ?? throw ApiException.NotFound("Zápis");
            // The collection expression wraps the single entry, so the same list-based classifier
            // used by the listing can run on it.
            await JournalEnrichment.ClassifyAllAsync(db, [e]);
            var names = await db.Accounts.ToDictionaryAsync(a => a.Number, a => a.Name);
            var szcp = await SzcpCodes.LoadAsync(db);
            // No JournalVatInfo is passed here, so the PCU and VAT-period fields of this response
            // are null.
            return ToDto(e, names, szcp);
        });

        group.MapPost("", async (JournalEntryInput input, AppDbContext db, ICompanyContext cc) =>
        {
            // The company must keep double-entry books before any entry can be created.
            // RequireCompany is called again on the next line, and both calls return the company
            // id.
            await CompanyEndpoints.RequireDoubleEntryAsync(db, cc.RequireCompany());
            var e = await CreateAsync(db, cc.RequireCompany(), input, cc.UserEmail);
            var names = await db.Accounts.ToDictionaryAsync(a => a.Number, a => a.Name);
            var szcp = await SzcpCodes.LoadAsync(db);
            // Responds with 201 and a location header pointing at the new entry's id.
            return Results.Created($"/api/journal/{e.Id}", ToDto(e, names, szcp));
        }).Produces<JournalEntryDto>(201);

        group.MapPut("/{id:guid}", async (Guid id, JournalEntryInput input, AppDbContext db, ICompanyContext cc) =>
        {
            await CompanyEndpoints.RequireDoubleEntryAsync(db, cc.RequireCompany());
            // UpdateAsync performs all the checks and the correction audit, and it saves before
            // the DTO is built.
            var e = await UpdateAsync(db, cc.RequireCompany(), id, input, cc.UserEmail);
            var names = await db.Accounts.ToDictionaryAsync(a => a.Number, a => a.Name);
            var szcp = await SzcpCodes.LoadAsync(db);
            return Results.Ok(ToDto(e, names, szcp));
        }).Produces<JournalEntryDto>();

        // Returns 204 on success. Every refusal comes from the exceptions thrown inside
        // DeleteAsync.
        group.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            await DeleteAsync(db, cc.RequireCompany(), id, cc.UserEmail);
            return Results.NoContent();
        }).Produces(204);

        // Storno zápisu – vznikne opačný zápis (MD↔D).
        group.MapPost("/{id:guid}/cancel", async (Guid id, JournalCancelInput? input, AppDbContext db, DocumentService docs, ICompanyContext cc) =>
        {
            // Reversal never edits the original's lines. It creates a new mirrored entry and links
            // the two entries in both directions.
            var companyId = cc.RequireCompany();
            var e = await db.JournalEntries.Include(x => x.Lines)
                        .FirstOrDefaultAsync(x => x.Id == id) ?? throw ApiException.NotFound("Zápis");
            // An entry that came from a document is reversed through the document's own reversal
            // instead.
            if (e.DocumentId != null)
                throw ApiException.Conflict("Zápis vytvorený z dokladu stornujte cez doklad (Storno dokladu).");
            JournalEntryRules.EnsureCancellable(e);   // systémový / už stornovaný – nevytvorí nič
            // The reason is mandatory, and a missing one is reported under the field key "reason".
            var reason = JournalEntryRules.RequireReason(input?.Reason, "reason",
                "Uveďte dôvod storna (§ 34 ods. 2 zákona o účtovníctve).");

            // Dátum storna je predvolene dnes a nesmie byť skôr ako dátum stornovaného zápisu.
            var date = input?.Date ?? DateOnly.FromDateTime(DateTime.Today);
            // The comparison is strict, so a reversal on the same date as the original is allowed
            // and one dated a day earlier is rejected.
            if (date < e.Date)
                throw ApiException.Validation(new() { ["date"] =
                    [$"Dátum storna nemôže byť pred dátumom stornovaného zápisu ({e.Date:d. M. yyyy})."] });
            // Only the fiscal year that contains the reversal date has to be open; the original's
            // year is not checked here.
            await FiscalYears.RequireOpenAsync(db, companyId, date);
            // Each line keeps its account and analytics, and its amounts are swapped in LineNo
            // order. For example, a line with debit 100 and credit 0 becomes credit 100 and debit
            // 0 on the same account, so the reversal nets the original to zero. Non-null text gets
            // a "Storno " prefix.
            var reversal = e.Lines.OrderBy(l => l.LineNo)
                .Select(l => new JournalLine
                {
                    AccountNumber = l.AccountNumber, Debit = l.Credit, Credit = l.Debit,
                    PartnerId = l.PartnerId, Text = l.Text == null ? null : $"Storno {l.Text}",
                    VatRateCode = l.VatRateCode, CostCenterId = l.CostCenterId, ProjectId = l.ProjectId,
                    ActivityId = l.ActivityId, EmployeeId = l.EmployeeId,
                    VatSumType = l.VatSumType, KvSection = l.KvSection
                }).ToList();
            // Storno nesmie meniť DPH v uzavretom období DPH.
            await EnsureVatPeriodOpenAsync(db, date, e.Period, reversal, null);
            // Builds the new entry from the mirrored lines. Header fields that this call does not
            // take are then copied from the original below.
            var storno = await docs.CreateEntryAsync(date, "Storno " + JournalBulk.Label(e) + " – " + e.Description,
                reversal, null, reason, false);
            // Origin records which entry this reversal cancels, and CancelledByEntryId below
            // records the opposite link.
            storno.Origin = JournalEntryRules.StornoOrigin(e.Id);
            storno.CreatedBy = cc.UserEmail;
            storno.PartnerId = e.PartnerId;
            storno.PartnerName = e.PartnerName;
            storno.VariableSymbol = e.VariableSymbol;
            storno.SpecificSymbol = e.SpecificSymbol;
            storno.Currency = e.Currency;
            storno.ExchangeRate = e.ExchangeRate;
            // The reversal keeps the original's period, which is also the value that was passed to
            // the VAT-period check above.
            storno.Period = e.Period;
            storno.ExcludeFromSaldo = e.ExcludeFromSaldo;
            // The reason is included in the search key, so reversals can be found by the reason
            // text.
            storno.SearchKey = SearchText.Key(storno.Description, e.PartnerName, e.VariableSymbol, e.SpecificSymbol, reason);
            // These link fields and the header values set on the reversal are persisted together
            // by the SaveChangesAsync call below.
            e.CancelledByEntryId = storno.Id;
            e.CancelReason = reason;
            await db.SaveChangesAsync();
            return Results.Created($"/api/journal/{storno.Id}",
                ToDto(storno, await db.Accounts.ToDictionaryAsync(a => a.Number, a => a.Name), await SzcpCodes.LoadAsync(db)));
        }).Produces<JournalEntryDto>(201);
    }

    /// <summary>Založí zápis po kontrole vstupu a pridelí mu číslo v rámci účtovného roka.</summary>
    public static async Task<JournalEntry> CreateAsync(AppDbContext db, Guid companyId,
        JournalEntryInput input, string? user = null)
    {
        // Validation throws before a number is allocated, so invalid input never uses up a number.
        await ValidateAsync(input, db, companyId);
        // The fiscal year comes from the entry date. Numbering is kept per company and per fiscal
        // year.
        var fyYear = await FiscalYears.YearForAsync(db, companyId, input.Date);
        var number = await JournalNumbers.NextAsync(db, companyId, fyYear);
        // The description is stored trimmed. It has to be set before ApplyHeaderAsync, because the
        // search key is built from it.
        var e = new JournalEntry
        {
            CompanyId = companyId,
            Number = number,
            Date = input.Date,
            Description = input.Description.Trim(),
            FiscalYear = fyYear,
            CreatedBy = user
        };
        await ApplyHeaderAsync(e, input, db);
        ApplyLines(e, input);
        // This check runs after ApplyLines, because whether it applies depends on the VatSumType
        // of the stored lines.
        await EnsureVatPeriodOpenAsync(db, e);
        db.JournalEntries.Add(e);
        await db.SaveChangesAsync();
        return e;
    }

    /// <summary>
    /// Zápis, ktorý priamo mení DPH, nesmie zasiahnuť obdobie uzavreté uzávierkou DPH.
    /// </summary>
    private static Task EnsureVatPeriodOpenAsync(AppDbContext db, JournalEntry e)
        => EnsureVatPeriodOpenAsync(db, e.Date, e.Period, e.Lines, e.DocumentId);

    /// <summary>
    /// The check is skipped when the entry comes from a document, when its period is not Normal, or
    /// when no line has a VatSumType. Otherwise, any locked VAT closing that covers the date raises
    /// a conflict keyed to the "date" field; for example, a Normal entry with one VAT-typed line
    /// dated inside a closed VAT period is refused.
    /// </summary>
    private static async Task EnsureVatPeriodOpenAsync(AppDbContext db, DateOnly date,
        JournalPeriod period, IEnumerable<JournalLine> lines, Guid? documentId)
    {
        if (documentId != null || period != JournalPeriod.Normal
            || !lines.Any(l => l.VatSumType != null)) return;
        var closed = await VatClosingEndpoints.LockedClosingAtAsync(db, date);
        if (closed != null) throw VatClosingEndpoints.Locked(closed, "date");
    }

    public static async Task<JournalEntry> UpdateAsync(AppDbContext db, Guid companyId, Guid id,
        JournalEntryInput input, string? user = null)
    {
        // Loads the lines as well, because the non-system branch replaces all of them.
        var e = await db.JournalEntries.Include(x => x.Lines)
                    .FirstOrDefaultAsync(x => x.Id == id) ?? throw ApiException.NotFound("Zápis");
        // Locked entries and entries that come from a document are refused before any period or
        // reason check runs.
        if (e.IsLocked) throw ApiException.Conflict("Zápis je v uzavretom období.", "period_closed");
        if (e.DocumentId != null)
            throw ApiException.Conflict("Zápis vytvorený z dokladu upravte cez doklad.");
        // Zápis možno opraviť len v otvorenom období (§ 26 ods. 5, § 34 ods. 2 zákona o účtovníctve)
        await JournalEntryRules.EnsurePeriodOpenAsync(db, companyId, e.Date);
        // Nový dátum musí tiež patriť do otvoreného obdobia; systémovému zápisu sa dátum nemení.
        if (!e.IsSystem)
            await JournalEntryRules.EnsurePeriodOpenAsync(db, companyId, input.Date);
        // Eligibility for correction is checked before the reason is required, so an entry that
        // cannot be corrected fails with that error first.
        JournalEntryRules.EnsureCorrectable(e);
        // Dôvod opravy je povinný a ukladá sa do záznamu aj do auditu (§ 34 ods. 2 zákona o účtovníctve).
        var reason = JournalEntryRules.RequireReason(input.CorrectionReason, "correctionReason",
            "Uveďte dôvod opravy zápisu (§ 34 ods. 2 zákona o účtovníctve).");
        // Takes a snapshot of the state before the correction; it is compared with the state after
        // it in the audit record below.
        var before = JournalEntryVersion.Describe(e);
        // A system entry keeps its date, lines and header, and only its description and search key
        // are updated.
        if (e.IsSystem)
        {
            // Systémovému zápisu možno zmeniť iba popis.
            JournalEntryRules.EnsureOnlyTextChanged(e, input);
            e.Description = input.Description.Trim();
            // Unlike ApplyHeaderAsync, this search key includes DocumentNumber and leaves out
            // SpecificSymbol.
            e.SearchKey = SearchText.Key(e.Description, e.PartnerName, e.DocumentNumber, e.VariableSymbol);
        }
        else
        {
            // Runs while e still holds the old date and lines, so removing VAT from a closed
            // period is refused as well.
            await EnsureVatPeriodOpenAsync(db, e);   // pôvodné riadky nesmú byť v uzavretom období DPH
            await ValidateAsync(input, db, companyId);   // § 53 ods. 7: žiadny zápis mimo účtovných rokov
            var year = await FiscalYears.YearForAsync(db, companyId, input.Date);
            // For example, if the date is moved into the next fiscal year, the entry gets the next
            // number in that year's sequence. Its old number is not reassigned here.
            if (year != e.FiscalYear)    // prečíslovanie do roka nového dátumu
            {
                e.FiscalYear = year;
                e.Number = await JournalNumbers.NextAsync(db, companyId, year);
            }
            e.Date = input.Date;
            e.Description = input.Description.Trim();
            await ApplyHeaderAsync(e, input, db);

            // The old lines are removed from both the context and the navigation collection, so
            // that ApplyLines starts from an empty set.
            db.JournalLines.RemoveRange(e.Lines);
            e.Lines.Clear();
            ApplyLines(e, input);
            await EnsureVatPeriodOpenAsync(db, e);   // aj nové riadky
            // Each new line is marked Added, so EF Core inserts it rather than inferring its state
            // on an entry it already tracks.
            foreach (var l in e.Lines) db.Entry(l).State = EntityState.Added;
        }
        // The correction metadata uses UTC time. The audit row records the before and after
        // descriptions, the user and the reason.
        JournalEntryRules.MarkCorrected(e, reason, user, DateTime.UtcNow);
        db.AuditEntries.Add(JournalEntryVersion.CorrectionAudit(e, before,
            JournalEntryVersion.Describe(e), user, reason));
        await db.SaveChangesAsync();
        return e;
    }

    public static async Task DeleteAsync(AppDbContext db, Guid companyId, Guid id, string? user = null)
    {
        var entry = await db.JournalEntries.Include(x => x.Lines)
                    .FirstOrDefaultAsync(x => x.Id == id) ?? throw ApiException.NotFound("Zápis");
        // The lock and document checks come before the period, VAT and same-day checks, in the
        // same order that UpdateAsync uses.
        if (entry.IsLocked) throw ApiException.Conflict("Zápis je v uzavretom období.", "period_closed");
        if (entry.DocumentId != null)
            throw ApiException.Conflict("Zápis vytvorený z dokladu nemožno zmazať, stornujte doklad.");
        // Zápis možno zmazať len v otvorenom období (§ 34 ods. 1, § 26 ods. 5 zákona o účtovníctve)
        await JournalEntryRules.EnsurePeriodOpenAsync(db, companyId, entry.Date);
        await EnsureVatPeriodOpenAsync(db, entry);   // mazaním sa DPH mení
        // § 34 ods. 1: zápis možno zmazať len v deň vloženia
        JournalEntryRules.EnsureDeletable(entry);
        // The same-day rule is evaluated against the current UTC time and the requesting user.
        JournalEntryRules.EnsureSameDayDelete(entry, user, DateTime.UtcNow);
        // Deletion stops if other records still reference the entry.
        await JournalEntryReferences.EnsureUnreferencedAsync(db, id);
        // Mesiace časového rozlíšenia stratia odkaz na mazaný zápis.
        foreach (var month in await db.AccrualScheduleMonths.Where(m => m.JournalEntryId == id).ToListAsync())
            month.JournalEntryId = null;
        // The accrual months are unlinked and the entry is removed in one SaveChangesAsync call.
        db.JournalEntries.Remove(entry);
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Collects field-keyed errors and throws them all together. The VAT compatibility check and
    /// the open-year check run only after all the other checks pass.
    /// </summary>
    private static async Task ValidateAsync(JournalEntryInput i, AppDbContext db, Guid companyId)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Description))
            errors["description"] = ["Popis je povinný."];
        // At least two lines must have a non-zero amount after Money.R2. For example, three lines
        // where only one has an amount fail with the second message.
        if (i.Lines.Count < 2)
            errors["lines"] = ["Zápis musí mať aspoň dva riadky."];
        else if (i.Lines.Count(l => Money.R2(l.Debit) != 0 || Money.R2(l.Credit) != 0) < 2)
            errors["lines"] = ["Zápis musí mať aspoň dva riadky s nenulovou sumou."];

        var md = Money.R2(i.Lines.Sum(l => Money.R2(l.Debit)));
        var d = Money.R2(i.Lines.Sum(l => Money.R2(l.Credit)));
        if (md != d) errors["balance"] = [$"Zápis nie je vyvážený: MD {md} / D {d}."];

        // Only active accounts are accepted. Each unknown or inactive account number is listed
        // once.
        var accounts = await db.Accounts.Where(a => a.IsActive).Select(a => a.Number).ToHashSetAsync();
        var unknown = i.Lines.Select(l => l.AccountNumber).Where(a => !accounts.Contains(a)).Distinct().ToList();
        if (unknown.Count > 0)
            errors["accounts"] = ["Neznáme účty: " + string.Join(", ", unknown) + "."];

        // § 53 ods. 7 zákona o účtovníctve: zaúčtovať možno iba v rámci účtovných rokov.
        if (await FiscalYears.ForDateAsync(db, companyId, i.Date) == null)
            errors["date"] = [$"Dátum {i.Date:d. M. yyyy} nepatrí do žiadneho založeného účtovného roka."];

        // The currency defaults to EUR and is trimmed and upper-cased before the lookup, so " usd"
        // is checked as "USD".
        var currency = (i.Currency ?? "EUR").Trim().ToUpperInvariant();
        if (!JournalCurrencies.All.Contains(currency))
            errors["currency"] = ["Nepodporovaná mena: " + currency + "."];
        // A null rate passes; a rate of zero or below is rejected.
        if (i.ExchangeRate is <= 0)
            errors["exchangeRate"] = ["Kurz musí byť kladné číslo."];
        if (i.PartnerId is { } pid && !await db.Partners.AnyAsync(p => p.Id == pid))
            errors["partnerId"] = ["Partner neexistuje."];
        if (await Szcp.ValidateIdsAsync(db, i.Lines.Select(l => (l.CostCenterId, l.ProjectId, l.ActivityId, l.EmployeeId))) is { } szcp)
            errors["szcp"] = [szcp];

        // Normalizes each line's VAT sum type and KV section, recording errors under keys such as
        // lines[2].vatSumType.
        var kinds = new List<(string? vst, string? kv, int line)>();
        for (var n = 0; n < i.Lines.Count; n++)
            kinds.Add((VatSumTypes.NormalizeJournal(i.Lines[n].VatSumType, $"lines[{n}].vatSumType", errors),
                VatSumTypes.NormalizeKvSection(i.Lines[n].KvSection, $"lines[{n}].kvSection", errors), n));
        // Compatibility errors name lines counted from 1, so index 0 is reported as "Riadok 1".
        if (errors.Count > 0) throw ApiException.Validation(errors);
        foreach (var (vst, kv, n) in kinds)
            VatSumTypes.EnsureCompatible(vst, kv, $"Riadok {n + 1}");

        // Existence of the fiscal year is checked above; this call additionally requires that the
        // year is open.
        await FiscalYears.RequireOpenAsync(db, companyId, i.Date);
    }

    private static async Task ApplyHeaderAsync(JournalEntry e, JournalEntryInput input, AppDbContext db)
    {
        e.PartnerId = input.PartnerId;
        // The partner name is copied from the partner record. It is null when no partner is given
        // or the lookup finds nothing.
        e.PartnerName = input.PartnerId is { } pid
            ? await db.Partners.Where(p => p.Id == pid).Select(p => p.Name).FirstOrDefaultAsync()
            : null;
        // Blank symbols are stored as null, and other values are stored trimmed.
        e.VariableSymbol = string.IsNullOrWhiteSpace(input.VariableSymbol) ? null : input.VariableSymbol.Trim();
        e.SpecificSymbol = string.IsNullOrWhiteSpace(input.SpecificSymbol) ? null : input.SpecificSymbol.Trim();
        // Mena + kurz: v tuzemskej mene je kurz vždy 1.
        e.Currency = (input.Currency ?? "EUR").Trim().ToUpperInvariant();
        // EUR always gets rate 1. Another currency uses the input rate when it is positive; for
        // example, USD with rate 1.08 keeps 1.08, and USD with no rate gets 1.
        e.ExchangeRate = e.Currency == "EUR" ? 1m : input.ExchangeRate is > 0 ? input.ExchangeRate.Value : 1m;
        e.SearchKey = SearchText.Key(e.Description, e.PartnerName, e.VariableSymbol, e.SpecificSymbol);
        // A null value leaves the stored signature unchanged on update, while whitespace clears
        // it.
        if (input.RecordedBy != null)
            e.RecordedBy = string.IsNullOrWhiteSpace(input.RecordedBy) ? null : input.RecordedBy.Trim();
        if (input.PostedBy != null)
            e.PostedBy = string.IsNullOrWhiteSpace(input.PostedBy) ? null : input.PostedBy.Trim();
        if (input.ApprovedBy != null)
            e.ApprovedBy = string.IsNullOrWhiteSpace(input.ApprovedBy) ? null : input.ApprovedBy.Trim();
        // Period and the saldo flag are overwritten only when the input supplies them.
        if (input.Period is { } period) e.Period = period;
        if (input.ExcludeFromSaldo is { } exclude) e.ExcludeFromSaldo = exclude;
    }

    private static void ApplyLines(JournalEntry e, JournalEntryInput input)
    {
        int n = 1;
        foreach (var l in input.Lines.Where(l => l.Debit != 0 || l.Credit != 0))
        {
            var (vst, kv) = VatSumTypes.StoredJournalPair(l.VatSumType, l.KvSection);
            e.Lines.Add(new JournalLine
            {
                JournalEntryId = e.Id,
                LineNo = n++,
                AccountNumber = l.AccountNumber.Trim(),
                Debit = Money.R2(l.Debit),
                Credit = Money.R2(l.Credit),
                PartnerId = l.PartnerId,
                Text = l.Text,
                VatRateCode = l.VatRateCode,
                CostCenterId = l.CostCenterId,
                ProjectId = l.ProjectId,
                ActivityId = l.ActivityId,
                EmployeeId = l.EmployeeId,
                VatSumType = vst,
                KvSection = kv
            });
        }
    }

    /// <summary>
    /// Lines are returned in LineNo order. An account missing from the names dictionary gets a null
    /// name, and a null szcp falls back to SzcpCodes.Empty. The debit and credit totals are plain
    /// sums of the stored lines. An empty currency is shown as EUR and a zero rate as 1. Without
    /// vat, the PCU and VAT-period fields are null.
    /// </summary>
    public static JournalEntryDto ToDto(JournalEntry e, IDictionary<string, string> names,
        SzcpCodes? szcp = null, JournalVatInfo? vat = null) =>
        new(e.Id, e.Number, e.Date, e.Description, e.DocumentId, e.DocumentNumber, e.FiscalYear,
            e.IsLocked,
            e.Lines.OrderBy(l => l.LineNo)
                .Select(l => new JournalLineDto(l.Id, l.AccountNumber,
                    names.TryGetValue(l.AccountNumber, out var name) ? name : null,
                    l.Debit, l.Credit, l.PartnerId, l.Text, l.VatRateCode,
                    l.CostCenterId, l.ProjectId, l.ActivityId, l.EmployeeId,
                    (szcp ?? SzcpCodes.Empty).CostCenter(l.CostCenterId),
                    (szcp ?? SzcpCodes.Empty).Project(l.ProjectId),
                    (szcp ?? SzcpCodes.Empty).Activity(l.ActivityId),
                    (szcp ?? SzcpCodes.Empty).Employee(l.EmployeeId),
                    l.VatSumType, l.KvSection))
                .ToList(),
            e.Lines.Sum(l => l.Debit), e.Lines.Sum(l => l.Credit),
            e.PartnerId, e.PartnerName, e.VariableSymbol, e.SpecificSymbol,
            string.IsNullOrEmpty(e.Currency) ? "EUR" : e.Currency,
            e.ExchangeRate == 0 ? 1m : e.ExchangeRate,
            e.RecordedBy, e.PostedBy, e.ApprovedBy,
            e.Period, e.ExcludeFromSaldo, e.Origin,
            vat?.Pcu(e.DocumentId), vat?.Period(e.DocumentId),
            e.CreatedBy, e.CancelledByEntryId, e.CancelReason,
            e.CorrectedAt, e.CorrectedBy, e.CorrectionReason);

}
