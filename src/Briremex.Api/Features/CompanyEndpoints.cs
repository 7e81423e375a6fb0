/*
 * Serves the HTTP API under /companies for listing, reading, creating, updating, soft-deleting and
 * restoring companies, and for managing their fiscal years and logo. Every handler that acts on
 * one existing company first gets it through LoadAsync, which applies the demo, organisation and
 * user-assignment access rules and throws ApiException for 404 or 403. Create and update pass the
 * body through Validate and then Apply to copy CompanyInput onto the entity before
 * SaveChangesAsync. Steps that check existing records, such as changing the accounting system,
 * adding or reshaping a fiscal year and closing a year, call OfflineLeases.LockCompany before
 * reading what they check, and may run inside a database transaction.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using System.Linq.Expressions;
using System.Reflection;
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Closings;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.EInvoice;
using Briremex.Api.Features.SingleEntry;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// The logo limit LogoMaxBytes is 512 × 1024 = 524,288 bytes, which the upload error message
/// reports as 512 KB.
/// </summary>
public static class CompanyEndpoints
{
    /// <summary>Strop na veľkosť loga (PNG/JPG).</summary>
    public const int LogoMaxBytes = 512 * 1024;

    /// <summary>
    /// Registers the company routes on the given group. The deleted-list, delete and restore routes
    /// also require the Admin or Owner role; the others add no role requirement here and rely on
    /// the checks inside their handlers.
    /// </summary>
    public static void MapCompanies(this RouteGroupBuilder g)
    {
        var route = g.MapGroup("/companies");

        // ListAsync filters by demo status and by what the caller can reach.
        route.MapGet("", async (ClaimsPrincipal me, AppDbContext db) => await ListAsync(db, me));

        route.MapGet("/deleted", async (ClaimsPrincipal me, AppDbContext db) =>
            Results.Ok(await DeletedAsync(db, me))).RequireAuthorization(p => p.RequireRole("Admin", "Owner")).Produces<List<DeletedCompanyDto>>();

        // fiscalYears: true includes the company's fiscal years, ordered by Year, in the returned
        // entity.
        route.MapGet("/{id:guid}", async (Guid id, ClaimsPrincipal me, AppDbContext db)
            => Results.Ok(await LoadAsync(db, me, id, fiscalYears: true))).Produces<Company>();

        // name is a required query value that must match the company name. confirmWithoutArchive
        // defaults to false, so deleting a company without an archive needs the flag set
        // explicitly.
        route.MapDelete("/{id:guid}", async (Guid id, string name, ClaimsPrincipal me, AppDbContext db, bool confirmWithoutArchive = false) =>
        {
            var location = $"/api/companies/{id}";
            var result = await DeleteAsync(db, me, id, name, confirmWithoutArchive);
            // Replies 202 with the company URL and the deletion DTO, because the row is only
            // marked as deleted and can still be restored through the restore route.
            return Results.Accepted(location, result);
        }).RequireAuthorization(p => p.RequireRole("Admin", "Owner")).Produces<DeletedCompanyDto>(202);

        route.MapPost("/{id:guid}/restore", async (Guid id, ClaimsPrincipal me, AppDbContext db)
            => Results.Ok(await RestoreAsync(db, me, id))).RequireAuthorization(p => p.RequireRole("Admin", "Owner")).Produces<Company>();

        route.MapPost("", async (CompanyInput input, ClaimsPrincipal me, AppDbContext db) =>
        {
            // Validation runs before any role check or database work, so an invalid body returns
            // one 400 response that lists all field errors.
            Validate(input);
            // Zapnutie Importu/Miezd je spravovacia akcia → overí sa skôr, než vznikne firma.
            if (input.ImportEnabled == true) LegacyImportEndpoints.RequireImportRole(me);
            if (input.PayrollEnabled == true) RequireModuleRole(me);
            // The new company takes the caller's organisation; when there is no user record,
            // OrganizationId stays null.
            var current = await UserEndpoints.CurrentAsync(me, db);

            if (input.CopyFromCompanyId is { } srcId) await LoadAsync(db, me, srcId); // vzor musí byť dostupný – 404 inak
            var co = new Company { OrganizationId = current?.OrganizationId };
            Apply(co, input);

            // The first fiscal year comes from the configured start month and today's date. The
            // returned Year is reused below for seeding and copying.
            var (y, from, to) = FiscalYears.FirstFor(input.FiscalYearStartMonth, DateOnly.FromDateTime(DateTime.Today));
            co.FiscalYears.Add(new FiscalYear { Year = y, From = from, To = to });

            db.Companies.Add(co);
            // Saving first persists the company before the seed and copy steps use co.Id.
            await db.SaveChangesAsync();
            await Seed.SeedCompanyDefaultsAsync(db, co.Id, y);

            // Copying runs after the default seed, with an empty part list when CopyParts is null.
            if (input.CopyFromCompanyId is { } fromId)
                await CompanyCopy.CopyAsync(db, fromId, co.Id, input.CopyParts ?? [], y);

            return Results.Created($"/api/companies/{co.Id}", co);
        }).Produces<Company>(201);

        route.MapPut("/{id:guid}", async (Guid id, CompanyInput input, ClaimsPrincipal me, AppDbContext db) =>
        {
            Validate(input);
            // Loaded with its fiscal years so that the returned company includes them.
            var co = await LoadAsync(db, me, id, fiscalYears: true);
            // Zmena účtovnej sústavy sa robí len vo firme bez zápisov.
            await using var systemChange = input.AccountingSystem.HasValue && db.Database.CurrentTransaction == null
                ? await db.Database.BeginTransactionAsync()
                : null;
            // A transaction is opened only when an accounting system is supplied and no
            // transaction is active. The lock, reload, journal check and save then share it, and
            // the commit below runs only if this handler opened it.
            if (input.AccountingSystem is { } system)
            {
                await OfflineLeases.LockCompany(db, co.Id, default);
                await db.Entry(co).ReloadAsync();                    // kontrola nad aktuálnym stavom
                // The journal check runs only on a real change, so sending the current system
                // again passes even in a company that has records.
                if (system != co.AccountingSystem) await RequireNoJournalAsync(db, co.Id);
            }
            // Role checks run only when a flag actually changes, so resending the current value
            // needs no special role.
            if (input.ImportEnabled is { } wantsImport && wantsImport != co.ImportEnabled)
                LegacyImportEndpoints.RequireImportRole(me);
            if (input.PayrollEnabled is { } wantsPay && wantsPay != co.PayrollEnabled)
                RequireModuleRole(me); // Moduly zapínajú len vlastník/správca
            // Apply overwrites the entity before the price-level step, which can still throw a
            // validation error; the save is reached only when both succeed.
            Apply(co, input);
            await ApplyDefaultPriceLevelAsync(co, input.DefaultPriceLevelId, db);
            await db.SaveChangesAsync();
            if (systemChange != null) await systemChange.CommitAsync();
            return Results.Ok(co);
        }).Produces<Company>();

        route.MapPost("/{id:guid}/fiscal-years", async (Guid id, FiscalYearInput input, ClaimsPrincipal me, AppDbContext db) =>
        {
            // Creating the fiscal year, together with its number series, runs in one transaction
            // that commits after the save.
            await using var tx = await db.Database.BeginTransactionAsync();
            var co = await LoadAsync(db, me, id);
            await OfflineLeases.LockCompany(db, id, default);
            // The fiscal years are loaded after the lock, so the duplicate-year and range checks
            // see the current set.
            await db.Entry(co).Collection(c => c.FiscalYears).LoadAsync();
            if (co.FiscalYears.Any(f => f.Year == input.Year))
                throw ApiException.Conflict($"Účtovný rok {input.Year} už existuje.");

            // Obdobie: zadané, inak nadväzuje na posledný rok, inak kalendárny rok.
            var last = co.FiscalYears.OrderByDescending(f => f.To).FirstOrDefault();
            DateOnly from, to;
            // Explicit From and To are used only when both are given. Otherwise the range is 1
            // January to 31 December of input.Year, unless the year that FiscalYears.Next proposes
            // after the latest existing year equals input.Year; in that case Next's range is used.
            if (input is { From: { } givenFrom, To: { } givenTo }) (from, to) = (givenFrom, givenTo);
            else if (last is null || FiscalYears.Next(last).Item1 != input.Year)
                (from, to) = (new DateOnly(input.Year, 1, 1), new DateOnly(input.Year, 12, 31));
            else
                (_, from, to) = FiscalYears.Next(last);

            // The range is checked against the existing years before the new year is added to
            // co.FiscalYears.
            var error = FiscalYears.ValidateRange(from, to, co.FiscalYears);
            if (error != null) throw ApiException.BadRequest(error);

            var fy = new FiscalYear { CompanyId = id, Year = input.Year, From = from, To = to };
            db.FiscalYears.Add(fy);
            // The year is added to both the DbSet and the loaded collection, so co matches what
            // will be saved.
            co.FiscalYears.Add(fy);

            // Číselné rady nového roka sa prevezmú z predošlého roka; chýbajúci typ dostane predvolený rad.
            var previous = await db.NumberSeries.IgnoreQueryFilters()
                .Where(s => s.CompanyId == id && s.Year == input.Year - 1).ToListAsync();
            // Distinct removes repeated enum values, so each document type is handled once.
            // Previous series are read only from year input.Year - 1, with query filters off; if
            // that year has none, the fallback branch applies.
            foreach (var t in Enum.GetValues<DocumentType>().Distinct())
            {
                var series = previous.Where(s => s.DocumentType == t).ToList();
                if (series.Count == 0)
                {
                    // The fallback prefix comes from any existing series of this type in any year,
                    // or else from DocumentService.DefaultPrefix. The new series is the active
                    // default and starts at 1.
                    var prefix = await db.NumberSeries.IgnoreQueryFilters()
                        .Where(s => s.CompanyId == id && s.DocumentType == t)
                        .Select(s => s.Prefix).FirstOrDefaultAsync()
                        ?? DocumentService.DefaultPrefix(t);
                    db.NumberSeries.Add(new NumberSeries
                    {
                        CompanyId = id, DocumentType = t, Year = input.Year, NextNumber = 1,
                        Prefix = prefix, Code = prefix, Name = NumberSeriesEndpoints.DefaultName(t),
                        IsDefault = true, IsActive = true,
                    });
                    continue;
                }
                // Each previous-year series is copied with numbering restarted at 1, keeping its
                // prefix, format, account, default and active flags. An empty Code falls back to
                // the prefix, and an empty Name falls back to the default name.
                foreach (var s in series)
                    db.NumberSeries.Add(new NumberSeries
                    {
                        CompanyId = id, DocumentType = t, Year = input.Year, NextNumber = 1,
                        Prefix = s.Prefix,
                        Code = string.IsNullOrEmpty(s.Code) ? s.Prefix : s.Code,
                        Name = string.IsNullOrEmpty(s.Name) ? NumberSeriesEndpoints.DefaultName(t) : s.Name,
                        Format = s.Format, AccountNumber = s.AccountNumber,
                        IsDefault = s.IsDefault, IsActive = s.IsActive,
                    });
            }

            await db.SaveChangesAsync();
            await tx.CommitAsync();
            return Results.Ok(fy);
        }).Produces<FiscalYear>();

        route.MapGet("/{id:guid}/logo", async (Guid id, ClaimsPrincipal me, HttpResponse response, AppDbContext db) =>
        {
            var company = await LoadAsync(db, me, id);
            // Returns 404 when there is no logo or the stored bytes are not recognised as PNG or
            // JPEG. The served content type comes from the bytes, not from LogoContentType.
            if (company.Logo is not { Length: > 0 } bytes || DetectImageType(bytes) is not { } type) return Results.NotFound();
            // This policy blocks loading any resource and sandboxes the response, so the image
            // cannot act as an active document when opened directly.
            response.Headers.ContentSecurityPolicy = "default-src 'none'; sandbox";
            return Results.File(bytes, type);
        }).Produces<Stream>(200, "image/png", "image/jpeg");

        // Logo firmy (PNG/JPG).
        route.MapPost("/{id:guid}/logo", async (Guid id, IFormFile file, ClaimsPrincipal me, AppDbContext db) =>
        {
            var co = await LoadAsync(db, me, id);
            var errors = new Dictionary<string, string[]>();
            // Size is checked from file.Length before the body is read. For example, 600,000 bytes
            // exceeds 524,288 and gets the 512 KB message.
            if (file.Length == 0) errors["file"] = ["Súbor je prázdny."];
            else if (file.Length > LogoMaxBytes) errors["file"] = [$"Logo môže mať najviac {LogoMaxBytes / 1024} KB."];
            if (errors.Count > 0) throw ApiException.Validation(errors);

            await using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            var bytes = ms.ToArray();
            // The stored type comes from the leading bytes, and the client-declared content type
            // is ignored. DetectImageType needs more than 8 bytes for PNG and more than 3 for
            // JPEG, so a very small file fails as not an image.
            if (DetectImageType(bytes) is not { } type)
            {
                errors["file"] = ["Logo musí byť obrázok PNG alebo JPG."];
                throw ApiException.Validation(errors);
            }
            co.Logo = bytes;
            co.LogoContentType = type;
            await db.SaveChangesAsync();
            return Results.Ok(new CompanyLogoResult(true, type, bytes.Length));
        }).DisableAntiforgery().Produces<CompanyLogoResult>(200);

        route.MapDelete("/{id:guid}/logo", async (Guid id, ClaimsPrincipal me, AppDbContext db) =>
        {
            var co = await LoadAsync(db, me, id);
            // Clears both the bytes and the type, after which the GET route returns 404.
            co.Logo = null;
            co.LogoContentType = null;
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(204);

        route.MapPut("/{id:guid}/fiscal-years/{fyId:guid}", async (Guid id, Guid fyId, FiscalYearPeriodInput input, ClaimsPrincipal me, AppDbContext db) =>
        {
            var co = await LoadAsync(db, me, id, fiscalYears: true);
            // Only single-entry companies get a transaction, lock and reload here, because the
            // cash-register closing check below applies only to them.
            var single = co.AccountingSystem == AccountingSystem.SingleEntry;
            await using var cashTx = single ? await db.Database.BeginTransactionAsync() : null;
            if (single) await OfflineLeases.LockCompany(db, id, default);
            var fy = co.FiscalYears.FirstOrDefault(f => f.Id == fyId)
                ?? throw ApiException.NotFound("Účtovný rok");
            // Reloading after the lock makes IsClosed and the old From/To read the current state.
            if (single) await db.Entry(fy).ReloadAsync();
            if (fy.IsClosed)
                throw ApiException.Conflict("Účtovný rok " + FiscalYears.Label(fy) + " je uzavretý – obdobie nemožno meniť.");

            // The edited year is left out of the range check, so it cannot collide with its own
            // old range.
            var error = FiscalYears.ValidateRange(input.From, input.To, co.FiscalYears.Where(f => f.Id != fyId));
            if (error != null) throw ApiException.BadRequest(error);

            // Counts this year's journal entries, including filtered ones, that fall outside the
            // new range. For example, moving To one month earlier while 3 entries sit in that
            // month gives a 409 that names 3.
            var outside = await db.JournalEntries.IgnoreQueryFilters()
                .CountAsync(e => e.CompanyId == id && e.FiscalYear == fy.Year
                    && (e.Date < input.From || e.Date > input.To));
            if (outside > 0)
                throw ApiException.Conflict($"{outside} účtovných zápisov roka {FiscalYears.Label(fy)} má dátum mimo nového obdobia – najprv ich presuňte alebo zmažte.");

            // Platná uzávierka pokladnice v roku, ktorú zmena obdobia zasiahne, musí byť najprv otvorená.
            if (single && await db.CashRegisterClosings.IgnoreQueryFilters().AnyAsync(c =>
                    c.CompanyId == id && c.ReopenedAt == null && c.From >= fy.From && c.To <= fy.To
                    && (c.From < input.From || c.To > input.To || (c.FxEvidenceJson != null && c.To != input.To))))
                throw ApiException.Conflict("Najskôr otvorte uzávierku pokladnice dotknutú zmenou obdobia.");

            // Reached only after the cash-closing check. For single-entry companies, that check
            // blocks on any closing that has not been reopened, lies inside the old year, and
            // either starts before the new From, ends after the new To, or has FX evidence and
            // does not end exactly on the new To.
            fy.From = input.From;
            fy.To = input.To;
            await db.SaveChangesAsync();
            // This commit covers only the single-entry transaction opened above.
            if (cashTx != null) await cashTx.CommitAsync();
            return Results.Ok(fy);
        }).Produces<FiscalYear>();

        route.MapPost("/{id:guid}/fiscal-years/{fyId:guid}/close", async (Guid id, Guid fyId, ClaimsPrincipal me, AppDbContext db) =>
        {
            await LoadAsync(db, me, id);
            // The year is matched by company id too, so a year that belongs to another company
            // gives 404.
            var fy = await db.FiscalYears.FirstOrDefaultAsync(f => f.Id == fyId && f.CompanyId == id)
                ?? throw ApiException.NotFound("Účtovný rok");
            // GuardClosing may return null, which the commit below checks. The cash transaction is
            // opened only if no transaction is active after this call.
            await using var tx = await db.GuardClosing(id);  // Uzávierka roka v zámku firmy + transakcii
            var single = await db.Companies.AnyAsync(c => c.Id == id && c.AccountingSystem == AccountingSystem.SingleEntry);
            IDbContextTransaction? cashTx = null;
            try
            {
                if (single && db.Database.CurrentTransaction == null)
                    cashTx = await db.Database.BeginTransactionAsync();
                if (single)
                {
                    await OfflineLeases.LockCompany(db, id, default);
                    // For single-entry companies, RegisterFx.Missing is queried up to the year's
                    // end. Any returned messages are joined into one 409 with code
                    // cash_journal_incomplete, and the year stays open.
                    var missing = await RegisterFx.Missing(db, id, fy.To, default);
                    if (missing.Count > 0)
                        throw ApiException.Conflict(string.Join(" ", missing), "cash_journal_incomplete");
                }

            // IsClosed is only tracked here; it is persisted, together with the audit record, by
            // SaveChangesAsync below.
            fy.IsClosed = true;
            // Zámok na všetky zápisy roka.
            var locked = await db.JournalEntries.IgnoreQueryFilters()
                .Where(j => j.CompanyId == id && j.FiscalYear == fy.Year)
                .ExecuteUpdateAsync(s => s.SetProperty(j => j.IsLocked, true));
            // locked is the number of rows changed by the bulk update above, which writes straight
            // to the database without the change tracker. That count and the year's range go into
            // the audit details.
            var details = AccountingClosings.LockDetails(fy.From, fy.To, locked);
            // Invariant culture keeps the year in the audit details free of locale formatting.
            details["Year"] = fy.Year.ToString(System.Globalization.CultureInfo.InvariantCulture);
            db.Audit("Lock", "JournalEntry", fy.Id.ToString(),
                "Uzavretie účtovného roka " + FiscalYears.Label(fy), details, id);
            await db.SaveChangesAsync();
            // The closing transaction commits before the cash transaction. The finally block
            // disposes the cash transaction whether or not it was committed.
            if (tx != null) await tx.CommitAsync();
            if (cashTx != null) await cashTx.CommitAsync();
                return Results.Ok(fy);
            }
            finally
            {
                if (cashTx != null) await cashTx.DisposeAsync();
            }
        }).Produces<FiscalYear>();

        route.MapPost("/{id:guid}/fiscal-years/{fyId:guid}/reopen", async (Guid id, Guid fyId, ClaimsPrincipal me, AppDbContext db) =>
        {
            await LoadAsync(db, me, id);
            // Access is checked here, and the reopening itself is done by
            // FiscalYearEndpoints.ReopenAsync.
            return Results.Ok(await FiscalYearEndpoints.ReopenAsync(db, id, fyId));
        }).Produces<FiscalYear>();
    }

    /// <summary>Rozpoznanie podľa magic bytes – klientovi nedôverím (content-type môže klamať).</summary>
    public static string? DetectImageType(byte[] b)
        => b.Length > 8 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47 ? "image/png"
         : b.Length > 3 && b[0] == 0xFF && b[1] == 0xD8 && b[2] == 0xFF ? "image/jpeg"
         : null;

    /// <summary>
    /// Collects every field error into one dictionary and throws a single validation exception at
    /// the end. Blank optional texts skip their checks; for example, Ico "1234567" fails because it
    /// has 7 characters, while an empty Ico passes.
    /// </summary>
    private static void Validate(CompanyInput i)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Name)) errors["name"] = ["Názov firmy je povinný."];
        if (!string.IsNullOrWhiteSpace(i.Ico) && (i.Ico.Length != 8 || !i.Ico.All(char.IsDigit)))
            errors["ico"] = ["IČO musí mať 8 číslic."];
        if (i.FiscalYearStartMonth is < 1 or > 12)
            errors["fiscalYearStartMonth"] = ["Začiatok účtovného roka musí byť mesiac 1 až 12."];
        if (!Enum.IsDefined(i.AccountingUnitType)) errors["accountingUnitType"] = ["Neznámy typ účtovnej jednotky."];
        if (i.AccountingSystem is { } accSystem && !Enum.IsDefined(accSystem))
            errors["accountingSystem"] = ["Neznáma účtovná sústava (podvojné alebo jednoduché účtovníctvo)."];
        // The legal form is compared, after trimming, against LegalForms.All.
        if (!string.IsNullOrWhiteSpace(i.LegalForm) && !LegalForms.All.Contains(i.LegalForm.Trim()))
            errors["legalForm"] = ["Neznáma právna forma."];
        if (!Enum.IsDefined(i.VatPeriod)) errors["vatPeriod"] = ["Neznáme zdaňovacie obdobie."];
        // Range patterns include both ends, so 0 and 1 are valid VAT coefficients and 1.01 is not.
        if (i.VatCoefficient is < 0 or > 1) errors["vatCoefficient"] = ["Koeficient DPH musí byť v rozsahu 0 až 1."];
        // Účtovná mena je fixne EUR.
        if (!string.IsNullOrWhiteSpace(i.Currency)
            && !i.Currency.Trim().Equals("EUR", StringComparison.OrdinalIgnoreCase))
            errors["currency"] = ["Účtovať je možné iba v mene EUR."];
        // Just above, a blank currency or a trimmed, case-insensitive "EUR" such as " eur "
        // passes; Apply stores EUR in every case.
        if (i.AnalyticDigits is < 0 or > 6) errors["analyticDigits"] = ["Počet miest analytiky musí byť 0 až 6."];
        if (i.ReceivedInvoiceDueDays is < 0 or > 365) errors["receivedInvoiceDueDays"] = ["Splatnosť došlých faktúr musí byť 0 až 365 dní."];
        if (i.IncomeTaxRatePercent is < 0 or > 100) errors["incomeTaxRatePercent"] = ["Sadzba dane z príjmov musí byť 0 až 100 %."];
        if (!string.IsNullOrWhiteSpace(i.TaxOfficeCode))
        {
            var taxOfficeCode = i.TaxOfficeCode.Trim();
            // Length is checked after trimming, so up to 10 digits with surrounding spaces pass.
            if (taxOfficeCode.Length > 10 || !taxOfficeCode.All(char.IsDigit))
                errors["taxOfficeCode"] = ["Kód daňového úradu musí byť číselný (max. 10 číslic)."];
        }
        // After trimming, only §4, §7 and §7a are accepted.
        if (!string.IsNullOrWhiteSpace(i.VatRegistration)
            && i.VatRegistration.Trim() is not ("§4" or "§7" or "§7a"))
            errors["vatRegistration"] = ["Registrácia pre DPH je §4, §7 alebo §7a."];
        // For example, 62010 matches the 4–6 digit pattern, while 620 and 62.01 do not.
        if (!string.IsNullOrWhiteSpace(i.SkNace)
            && !System.Text.RegularExpressions.Regex.IsMatch(i.SkNace.Trim(), @"^\d{4,6}$"))
            errors["skNace"] = ["SK NACE je 4 až 6 číslic (napr. 62010)."];
        // The e-mail check requires only an @ and at most 200 characters after trimming.
        if (!string.IsNullOrWhiteSpace(i.Email) && (!i.Email.Contains('@') || i.Email.Trim().Length > 200))
            errors["email"] = ["Neplatný e-mail."];
        // These length limits count untrimmed characters.
        if (i.RegisterEntry is { Length: > 500 }) errors["registerEntry"] = ["Zápis v obchodnom registri môže mať najviac 500 znakov."];
        if (i.Signature is { Length: > 200 }) errors["signature"] = ["Podpis môže mať najviac 200 znakov."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>Moduly firmy (Import, Personalistika a mzdy) zapína len vlastník alebo správca.</summary>
    public static void RequireModuleRole(ClaimsPrincipal me)
    {
        // The role is read from the claim and must be in LegacyImportEndpoints.ImportRoles, the
        // same set used for the import switch.
        var role = me.FindFirst(ClaimTypes.Role)?.Value;
        if (!LegacyImportEndpoints.ImportRoles.Contains(role))
            throw ApiException.Forbidden(
                "Moduly firmy (Mzdy a personalistika) zapína a vypína len vlastník organizácie alebo správca.", "module_role_required");
    }

    /// <summary>Odmietne podvojné účtovanie vo firme s jednoduchým účtovníctvom.</summary>
    public static async Task RequireDoubleEntryAsync(AppDbContext db, Guid companyId)
    {
        // Projecting to a nullable enum makes an unknown company id yield null, which is not
        // SingleEntry, so the check passes.
        var system = await db.Companies.IgnoreQueryFilters().Where(c => c.Id == companyId)
            .Select(c => (AccountingSystem?)c.AccountingSystem).FirstOrDefaultAsync();
        if (system == AccountingSystem.SingleEntry)
            throw ApiException.Conflict("Firma vedie jednoduché účtovníctvo – doklady sa neúčtujú podvojne (MD/D), evidujú sa v peňažnom denníku. Podvojné účtovanie je možné len vo firme s podvojnou sústavou (Firma → Všeobecné nastavenia → Účtovná sústava a moduly).",
                "single_entry_no_journal");
    }

    private static async Task RequireNoJournalAsync(AppDbContext db, Guid companyId)
    {
        // The four existence checks short-circuit, so the first table with a row for the company
        // ends the queries and the change is refused. All of them ignore query filters, so
        // filtered rows count too.
        var locked = await db.JournalEntries.IgnoreQueryFilters().AnyAsync(j => j.CompanyId == companyId)
            || await db.CashRegisterClosings.IgnoreQueryFilters().AnyAsync(j => j.CompanyId == companyId)
            || await db.CashJournalRecords.IgnoreQueryFilters().AnyAsync(j => j.CompanyId == companyId)
            || await db.SingleEntryStatementInputs.IgnoreQueryFilters().AnyAsync(s => s.CompanyId == companyId);
        if (locked)
            throw ApiException.Conflict("Účtovnú sústavu možno zmeniť len vo firme bez účtovných zápisov – prechod medzi podvojným a jednoduchým účtovníctvom k 1. 1. pripravujeme.", "accounting_system_locked");
    }

    /// <summary>
    /// Turns blank or whitespace text into null and trims anything else; for example, "  12 "
    /// becomes "12".
    /// </summary>
    private static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>Firmy dostupné používateľovi; demo rola vidí len ukážkové firmy.</summary>
    public static async Task<List<Company>> ListAsync(AppDbContext db, ClaimsPrincipal me)
    {
        // Demo callers see only demo companies and other callers only non-demo ones. Here the role
        // comes only from the claim.
        var role = me.FindFirst(ClaimTypes.Role)?.Value;
        var isDemo = role == nameof(UserRole.Demo);
        var q = db.Companies
            .Include(x => x.FiscalYears.OrderBy(f => f.Year))
            .Where(x => x.IsDemo == isDemo);
        var current = await UserEndpoints.CurrentAsync(me, db); // Výber organizácie nevidí firmy cudzej organizácie
        return await q.ReachableBy(current, db).OrderBy(x => x.Name).ToListAsync();
    }

    /// <summary>Zmaže firmu (soft-delete) po potvrdení presného názvu; bez stiahnutého archívu
    /// len s výslovným potvrdením.</summary>
    public static async Task<DeletedCompanyDto> DeleteAsync(
        AppDbContext db, ClaimsPrincipal me, Guid id, string? name, bool confirmWithoutArchive)
    {
        // LoadAsync's access rules apply before any deletion check.
        var co = await LoadAsync(db, me, id);
        if (co.IsDemo) throw ApiException.Conflict("Ukážkovú firmu nemožno zmazať.", "demo_company");
        // The match ignores case and surrounding spaces, so " my firm " matches "My Firm". A
        // missing name never matches.
        if (!string.Equals(name?.Trim(), co.Name.Trim(), StringComparison.OrdinalIgnoreCase))
            throw ApiException.BadRequest("Na potvrdenie zadajte presný názov firmy.", "company_name_mismatch");
        if (co.ArchivedAt is null && !confirmWithoutArchive)
            throw ApiException.Conflict(
                "Firma nemá stiahnutý archív. Najprv si stiahnite archív (Firma → Archivuj / Obnov dáta z archívu), alebo zmazanie výslovne potvrďte bez archívu.",
                "archive_required");
        // Deletion only stamps DeletedAt and DeletedBy; the row remains, and RestoreAsync clears
        // both fields.
        co.DeletedAt = DateTime.UtcNow;
        // The author e-mail comes from the standard e-mail claim, then from an "email" claim, then
        // from the user record.
        co.DeletedBy = ChangeAuthor.Impersonated(me, me.FindFirst(ClaimTypes.Email)?.Value
            ?? me.FindFirst("email")?.Value
            ?? (await UserEndpoints.CurrentAsync(me, db))?.Email);
        await db.SaveChangesAsync();
        return Dto(co);
    }

    /// <summary>Obnoví firmu označenú na zmazanie.</summary>
    public static async Task<Company> RestoreAsync(AppDbContext db, ClaimsPrincipal me, Guid id)
    {
        // includeDeleted turns the query filters off, so a deleted company can be found.
        var co = await LoadAsync(db, me, id, fiscalYears: true, includeDeleted: true);
        if (co.DeletedAt is null)
            throw ApiException.Conflict("Firma nie je označená na zmazanie.", "not_deleted");
        co.DeletedAt = null;
        co.DeletedBy = null;
        await db.SaveChangesAsync();
        return co;
    }

    /// <summary>Zmazané (obnoviteľné) firmy dostupné používateľovi.</summary>
    public static async Task<List<DeletedCompanyDto>> DeletedAsync(AppDbContext db, ClaimsPrincipal me)
    {
        var current = await UserEndpoints.CurrentAsync(me, db);
        // Query filters are ignored to reach deleted rows, and demo companies are left out.
        var deleted = await db.Companies.IgnoreQueryFilters().Where(x => x.DeletedAt != null && !x.IsDemo)
            .ReachableBy(current, db).OrderByDescending(x => x.DeletedAt).ToListAsync();
        return deleted.Select(Dto).ToList();
    }

    /// <summary>
    /// The company passed in must have both DeletedAt and PurgeAfter set.
    /// </summary>
    private static DeletedCompanyDto Dto(Company c) => new(
        c.Id, c.Name, c.Ico, c.DeletedAt!.Value, c.PurgeAfter!.Value, c.DeletedBy, c.ArchivedAt);

    public static async Task<Company> LoadAsync(AppDbContext db, ClaimsPrincipal me, Guid id,
        bool fiscalYears = false, bool includeDeleted = false)
    {
        var q = includeDeleted ? db.Companies.IgnoreQueryFilters() : db.Companies.AsQueryable();
        if (fiscalYears) q = q.Include(x => x.FiscalYears.OrderBy(f => f.Year));
        var co = await q.FirstOrDefaultAsync(x => x.Id == id);
        // An unknown id returns 404 before any role check.
        if (co is null) throw ApiException.NotFound("Firma");
        var role = me.FindFirst(ClaimTypes.Role)?.Value;
        var current = await UserEndpoints.CurrentAsync(me, db);
        // Ukážková firma je odlúčená: demo používateľ vidí len ukážkové firmy, ostatné dostane ako 404.
        if (role == nameof(UserRole.Demo) || current?.Role == UserRole.Demo)
        {
            // A demo caller is recognised by the role claim or by the user record. Non-demo
            // companies look nonexistent to them, and demo companies are returned without the
            // organisation check.
            if (!co.IsDemo) throw ApiException.NotFound("Firma");
            return co;
        }
        // Admin bez záznamu používateľa (bootstrap) vidí každú firmu.
        if (current is null && role == nameof(UserRole.Admin)) return co;
        // Neznámy používateľ, nie Admin: 403.
        if (current is null) throw new ApiException(StatusCodes.Status403Forbidden, "Prístup zamietnutý",
            "Používateľ už neexistuje – prihláste sa znova.");
        // Cudzia organizácia sa navonok neprejaví – 404, nie 403.
        if (!OrganisationScope.ReachesCompany(current, co.OrganizationId)) throw ApiException.NotFound("Firma");
        // Bežný používateľ vidí len firmy, ku ktorým je priradený.
        if (current.Role == UserRole.User)
        {
            // Only the User role needs an explicit assignment; other roles that have a user record
            // pass once the organisation check succeeds.
            var allowed = await db.UserCompanies.AnyAsync(x => x.UserId == current.Id && x.CompanyId == id);
            if (!allowed) throw new ApiException(StatusCodes.Status403Forbidden, "Prístup zamietnutý",
                "Nemáte prístup k tejto firme – požiadajte správcu o priradenie.");
        }
        return co;
    }

    /// <summary>
    /// Overwrites every plain field from the input, so an omitted optional text clears the stored
    /// value. Nullable switches (import, payroll, Intrastat, accounting system, tax-advance
    /// periods, PEPPOL ID) change only when they are supplied.
    /// </summary>
    private static void Apply(Company c, CompanyInput i)
    {
        c.Name = i.Name.Trim();
        c.Ico = i.Ico?.Trim() ?? "";
        c.Dic = i.Dic?.Trim() ?? "";
        c.IcDph = i.IcDph?.Trim();
        c.Street = i.Street ?? "";
        c.City = i.City ?? "";
        c.Zip = i.Zip ?? "";
        // A blank country defaults to SK, and Currency is always stored as EUR.
        c.Country = string.IsNullOrWhiteSpace(i.Country) ? "SK" : i.Country;
        c.Iban = i.Iban?.Trim();
        c.IsVatPayer = i.IsVatPayer;
        c.FiscalYearStartMonth = i.FiscalYearStartMonth;
        c.AccountingUnitType = i.AccountingUnitType;
        c.LegalForm = N(i.LegalForm) ?? "Podnikateľský subjekt";
        c.VatPeriod = i.VatPeriod;
        c.VatOnPayment = i.VatOnPayment;
        c.VatCoefficient = i.VatCoefficient;
        c.Currency = "EUR";
        c.AnalyticDigits = i.AnalyticDigits;
        c.ReceivedInvoiceDueDays = i.ReceivedInvoiceDueDays;
        c.FxDiffInTaxBase = i.FxDiffInTaxBase;
        c.ManualDocumentNumbers = i.ManualDocumentNumbers;
        c.IncomeTaxRatePercent = i.IncomeTaxRatePercent;
        c.TaxOfficeCode = N(i.TaxOfficeCode);
        c.RegisterEntry = N(i.RegisterEntry);
        c.EInvoiceInfo = N(i.EInvoiceInfo);
        // Platca bez zadanej registrácie je registrovaný podľa §4.
        c.VatRegistration = i.IsVatPayer ? N(i.VatRegistration) ?? "§4" : N(i.VatRegistration);
        c.SkNace = N(i.SkNace);
        c.Phone = N(i.Phone);
        c.Email = N(i.Email);
        c.Web = N(i.Web);
        if (i.ImportEnabled is { } imp) c.ImportEnabled = imp;
        // Undefined enum values fall back to Monthly instead of failing.
        if (i.IncomeTaxAdvancePeriod is { } per) c.IncomeTaxAdvancePeriod = Enum.IsDefined(per) ? per : TaxAdvancePeriod.Monthly;
        if (i.VehicleTaxAdvancePeriod is { } vpr) c.VehicleTaxAdvancePeriod = Enum.IsDefined(vpr) ? vpr : TaxAdvancePeriod.Monthly;
        // Out-of-range values are coerced rather than rejected: 6 depreciation months become 12,
        // 400 issued due days become 365, and an AutoPostOnIssue of 5 becomes 2.
        c.AssetDepreciationMonths = i.AssetDepreciationMonths is 1 or 3 or 12 ? i.AssetDepreciationMonths : 12;
        c.IssuedInvoiceDueDays = Math.Clamp(i.IssuedInvoiceDueDays, 0, 365);
        c.InvoiceTextAbove = N(i.InvoiceTextAbove);
        c.InvoiceTextBelow = N(i.InvoiceTextBelow);
        c.AutoStockIssueOnIssue = i.AutoStockIssueOnIssue;
        c.AutoPostOnIssue = Math.Clamp(i.AutoPostOnIssue, 0, 2);
        c.Signature = N(i.Signature);
        if (i.IntrastatEnabled is { } intra) c.IntrastatEnabled = intra;
        // A threshold that is negative after Money.R2 is stored as 0.
        if (i.IntrastatArrivalThreshold is { } inThr) c.IntrastatArrivalThreshold = Math.Max(0m, Money.R2(inThr));
        if (i.IntrastatDispatchThreshold is { } outThr) c.IntrastatDispatchThreshold = Math.Max(0m, Money.R2(outThr));
        if (i.AccountingSystem is { } accSystem) c.AccountingSystem = accSystem;
        // Rola pre zmenu sa overuje v endpointe (RequireModuleRole).
        if (i.PayrollEnabled is { } wantsPayroll) c.PayrollEnabled = wantsPayroll;
        // PEPPOL ID – normalizuj alebo odmietni.
        if (i.PeppolId is not null)
        {
            var err = new Dictionary<string, string[]>();
            // PeppolIds.Normalize reports problems into err under the key peppolId, and any entry
            // there aborts with a validation exception.
            c.PeppolId = PeppolIds.Normalize(i.PeppolId, "peppolId", err);
            if (err.Count > 0) throw ApiException.Validation(err);
        }
    }

    /// <summary>Nastaví predvolenú cenovú úroveň firmy; musí byť aktívna a patriť firme.</summary>
    private static async Task ApplyDefaultPriceLevelAsync(Company c, Guid? levelId, AppDbContext db)
    {
        // An unchanged level, including null to null, does nothing.
        if (c.DefaultPriceLevelId == levelId) return;
        // A non-null id must be an active level of this company; the check runs with query filters
        // off.
        if (levelId is { } id && !await db.PriceLevels.IgnoreQueryFilters()
            .AnyAsync(l => l.Id == id && l.CompanyId == c.Id && l.IsActive))
            throw ApiException.Validation(new() { ["defaultPriceLevelId"] = ["Vyberte aktívnu cenovú úroveň firmy."] });
        // Loads the current default levels plus the chosen one and sets IsDefault only on the
        // chosen level. For example, switching from A to B clears A and marks B, and a null id
        // clears every default.
        foreach (var l in await db.PriceLevels.IgnoreQueryFilters()
            .Where(l => l.CompanyId == c.Id && (l.IsDefault || l.Id == levelId)).ToListAsync())
            l.IsDefault = l.Id == levelId;
        c.DefaultPriceLevelId = levelId;
    }
}
