/*
 * Builds the single-entry annual statements for the selected company and year: an income and
 * expenses statement and an assets and liabilities statement. They are served as JSON, PDF or XML,
 * and the inventory and comparative inputs can be saved. ReadAsync is the hub: it validates the
 * company and year, loads both fiscal ranges, decodes the stored input JSON and sums classified
 * journal allocations per category. It then builds the rows, collects blocking issues, adds
 * suggested balances and hashes the key parts into a Snapshot. SaveAsync validates and stores the
 * inputs under a revision check, then rereads inside the same transaction. Exports go through
 * ForExportAsync, which rejects stale or incomplete reports.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Reports;
using Briremex.Api.Features.Sync;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.SingleEntry;

public sealed class SingleEntryStatementsModule : IEndpointModule
{
    public string Prefix => "/reports/single-entry";
    public string PermissionModule => "uctovnictvo";
    public void Map(RouteGroupBuilder secured)
    {
        // Every route below is relative to Prefix inside the already secured group.
        var g = secured.MapGroup(Prefix);
        g.MapGet("/{year:int}", async (int year, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await ReadAsync(db, cc.RequireCompany(), year)))
            .WithSummary("Riadna účtovná závierka v JÚ – oba výkazy Úč FO");
        // The PUT answers with the fully recomputed report, not just the saved input.
        g.MapPut("/{year:int}/input", async (int year, SingleEntryStatementSave input, AppDbContext db, ICompanyContext cc) =>
            Results.Ok(await SaveAsync(db, cc.RequireCompany(), year, input)))
            .WithSummary("Uložiť inventúrne a porovnávacie údaje závierky Úč FO");
        // The optional snapshot query value is the hash the client last saw; passing it makes the
        // export fail with a conflict if anything hashed has changed since.
        g.MapGet("/{year:int}/pdf", async (int year, string? snapshot, AppDbContext db, ICompanyContext cc) =>
            Results.File(SingleEntryStatementsPdf.Render(await ForExportAsync(db, cc.RequireCompany(), year, snapshot)),
            "application/pdf", $"UZFOv14-{year}.pdf"))
            .WithSummary("Riadna účtovná závierka v JÚ vo formáte PDF");
        g.MapGet("/{year:int}/xml", async (int year, string? snapshot, AppDbContext db, ICompanyContext cc) =>
        {
            var report = await ForExportAsync(db, cc.RequireCompany(), year, snapshot);
            return Results.File(System.Text.Encoding.UTF8.GetBytes(SingleEntryXml.Render(report)), "application/xml", $"UZFOv14-{year}.xml");
        })
            .WithSummary("Elektronické tlačivo UZFOv14 na import do formulára Finančnej správy");
    }
    /// <summary>
    /// The snapshot comparison runs before the readiness check, so a client holding an outdated
    /// view is told to refresh even if the new data also has issues. Any remaining issues are
    /// joined with spaces into one conflict message.
    /// </summary>
    public static async Task<SingleEntryStatementsDto> ForExportAsync(AppDbContext db, Guid companyId, int year, string? snapshot = null)
    {
        var report = await ReadAsync(db, companyId, year);
        if (snapshot is not null && report.Snapshot != snapshot) throw ApiException.Conflict("Od zobrazenia výkazu sa zmenili podklady. Obnovte závierku a skontrolujte nové údaje.", "statement_snapshot_changed");
        if (!report.Ready) throw ApiException.Conflict(string.Join(" ", report.Issues), "statement_incomplete");
        return report;
    }

    /// <summary>
    /// Checks run in a fixed order: company selection must match the context's current company,
    /// then the year range, existence, single-entry system and legal form. It loads without
    /// tracking because the company is only read.
    /// </summary>
    static async Task<Company> CompanyAsync(AppDbContext db, Guid companyId, int year)
    {
        if (companyId == Guid.Empty || db.CurrentCompanyId != companyId) throw ApiException.Forbidden("Vyberte firmu.");
        if (year is < 2014 or > 2100) throw ApiException.BadRequest("Vzor Úč FO je dostupný za roky 2014 až 2100.");
        var company = await db.Companies.AsNoTracking().FirstOrDefaultAsync(c => c.Id == companyId)
            ?? throw ApiException.NotFound("Firma");
        if (company.AccountingSystem != AccountingSystem.SingleEntry)
            throw ApiException.BadRequest("Úč FO patrí firme v sústave jednoduchého účtovníctva.", "single_entry_required");
        // The legal form must equal one of these two exact strings; a null or any other spelling
        // is rejected.
        if (company.LegalForm is not "Fyzická osoba – podnikateľ" and not "Podnikateľský subjekt")
            throw ApiException.BadRequest("Vzor Úč FO je určený podnikateľom a fyzickým osobám vykonávajúcim inú samostatnú zárobkovú činnosť.");
        return company;
    }

    /// <summary>
    /// Deserialization to null, as for stored JSON "null", is turned into an InvalidDataException.
    /// </summary>
    static SingleEntryReportInput Decode(SingleEntryStatementInput entity)
        => JsonSerializer.Deserialize<SingleEntryReportInput>(entity.DataJson)
           ?? throw new InvalidDataException("Nečitateľné podklady k závierke Úč FO.");

    /// <summary>
    /// SingleOrDefaultAsync throws if more than one input row exists for the same company and year.
    /// </summary>
    static Task<SingleEntryStatementInput?> FindAsync(AppDbContext db, Guid companyId, int year) =>
        db.SingleEntryStatementInputs.AsNoTracking().SingleOrDefaultAsync(s => s.CompanyId == companyId && s.Year == year);

    public static async Task<SingleEntryStatementsDto> SaveAsync(AppDbContext db, Guid companyId, int year, SingleEntryStatementSave input)
    {
        if (companyId == Guid.Empty || db.CurrentCompanyId != companyId) throw ApiException.Forbidden("Vyberte firmu.");
        // The company lock is taken right after the transaction opens, so all later reads and the
        // write happen after it inside that transaction.
        await using var tx = await db.Database.BeginTransactionAsync();
        await OfflineLeases.LockCompany(db, companyId, default);
        await CompanyAsync(db, companyId, year);
        // Only the end of the fiscal range is used; the year must still be open at that date.
        var (_, to) = await FiscalYears.RangeForAsync(db, companyId, year);
        await FiscalYears.RequireOpenAsync(db, companyId, to);
        if (input.PreviousMode is not ("manual" or "carry" or "none"))
            throw ApiException.BadRequest("Vyberte spôsob vykázania predchádzajúceho obdobia.");
        // Both balance sets are validated even when the chosen mode later replaces or discards
        // Previous.
        SingleEntryStatements.ValidateBalances(input.Current);
        SingleEntryStatements.ValidateBalances(input.Previous);
        var previous = input.Previous;
        if (input.PreviousMode == "none") previous = [];
        if (input.PreviousMode == "carry")
        {
            // Carry copies the prior year's stored current balances; it needs a stored prior year
            // containing every inventory row number, otherwise it conflicts.
            var prior = await FindAsync(db, companyId, year - 1);
            var priorInput = prior is null ? null : Decode(prior).Current;
            if (priorInput is null || !SingleEntryStatements.InventoryRowNumbers.All(priorInput.ContainsKey))
                throw ApiException.Conflict("V minulom roku chýbajú úplné inventúrne stavy. Môžete ich zadať z predchádzajúcej závierky ručne.");
            previous = priorInput;
        }
        // Loaded with tracking, unlike FindAsync, so the changes below are saved on the same
        // entity.
        var existing = await db.SingleEntryStatementInputs.SingleOrDefaultAsync(s => s.CompanyId == companyId && s.Year == year);
        // Optimistic check: the client must send the revision it read, or null when nothing was
        // stored yet. If two users read revision A and the first save produces B, the second still
        // sends A and gets the stale conflict.
        if (input.Revision != existing?.Revision) throw Stale();
        var entity = existing ?? new SingleEntryStatementInput { CompanyId = companyId, Year = year };
        entity.DataJson = JsonSerializer.Serialize(new SingleEntryReportInput(input.Current, previous, input.PreviousMode, input.CompiledOn));
        // Every save issues a new revision. A concurrency exception during SaveChanges is reported
        // as the same stale conflict.
        entity.Revision = Guid.NewGuid();
        if (existing is null) db.SingleEntryStatementInputs.Add(entity);
        try { await db.SaveChangesAsync(); }
        catch (DbUpdateConcurrencyException) { throw Stale(); }
        // Reread before commit; ReadAsync sees the open transaction and does not start its own.
        var report = await ReadAsync(db, companyId, year);
        await tx.CommitAsync();
        return report;
    }

    static ApiException Stale() => ApiException.Conflict("Iný používateľ už zmenil podklady. Obnovte závierku a skontrolujte svoje zmeny.", "statement_revision_conflict");

    public static async Task<SingleEntryStatementsDto> ReadAsync(AppDbContext db, Guid companyId, int year)
    {
        // One consistent snapshot of all statement inputs.
        await using var tx = db.Database.CurrentTransaction is null
            ? await db.Database.BeginTransactionAsync(db.Database.IsNpgsql() ? System.Data.IsolationLevel.RepeatableRead : db.Database.IsSqlite() ? System.Data.IsolationLevel.Serializable : System.Data.IsolationLevel.Snapshot)
            : null;
        var company = await CompanyAsync(db, companyId, year);
        var (from, to) = await FiscalYears.RangeForAsync(db, companyId, year);
        var previousPeriod = await FiscalYears.RangeForAsync(db, companyId, year - 1);
        var entity = await FindAsync(db, companyId, year);
        // With no stored input the report uses empty balances, manual mode and no compile date,
        // which CheckPeriod then reports as issues.
        var input = entity is null ? new SingleEntryReportInput([], [], "manual", null) : Decode(entity);
        var journal = await SingleEntryJournal.ReadAsync(db, companyId, from, to);
        var issues = new List<string>(journal.Warnings);
        // Only classified journal rows count, and allocations are summed per category; two
        // allocations of 100 and 50 in one category yield 150.
        var categories = journal.Rows.Where(row => row.Classified).SelectMany(row => row.Allocations)
            .GroupBy(a => a.Category).ToDictionary(g => g.Key, g => g.Sum(a => a.Amount));
        var income = SingleEntryStatements.Income(categories);
        var balances = SingleEntryStatements.Balances(input);
        CheckRows(income, balances, issues);
        CheckPeriod(input, from, to, previousPeriod.To, issues);
        CheckIdentification(company, issues);
        var suggestions = await SuggestionsAsync(db, companyId, journal, to);
        var companyDto = new SingleEntryCompany(company.Name, company.Ico, company.Dic, company.SkNace, company.Street, company.City, company.Zip, company.Phone, company.Email);
        // In mode none the comparative period dates are null; Ready is true only when no issue was
        // collected.
        var result = new SingleEntryStatementsDto(year, from, to, input.PreviousMode == "none" ? null : previousPeriod.From, input.PreviousMode == "none" ? null : previousPeriod.To,
            companyDto, income, balances, input, entity?.Revision, issues, issues.Count == 0, suggestions, null);
        // Issues and suggestions are left out of the hash. Stored input enters through the
        // computed balances, CompiledOn and Revision, and any save changes the revision.
        var identity = System.Security.Cryptography.SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(new
            { result.Year, result.From, result.To, result.PreviousFrom, result.PreviousTo, result.Company, result.IncomeExpenses, result.AssetsLiabilities, result.Input.CompiledOn, result.Revision }));
        if (tx is not null) await tx.CommitAsync();
        return result with { Snapshot = Convert.ToHexString(identity) };
    }
    static void CheckRows(IReadOnlyList<SingleEntryStatementRow> income, IReadOnlyList<SingleEntryStatementRow> balances, List<string> issues)
    {
        // Income rows other than 12 must be between zero and 999,999,999,999; balance rows other
        // than 21 may be negative but must stay within twelve digits in both columns.
        foreach (var row in income.Where(r => r.Number != "12" && r.Current is < 0 or > 999999999999m))
            issues.Add($"Výkaz o príjmoch a výdavkoch, riadok {row.Number}: skontrolujte členenie v denníku. Tlačivo vyžaduje nezápornú sumu s najviac 12 číslicami.");
        foreach (var row in balances.Where(r => r.Number != "21" && (r.Current is > 999999999999m or < -999999999999m || r.Previous is > 999999999999m or < -999999999999m)))
            issues.Add($"Výkaz o majetku a záväzkoch, riadok {row.Number}: suma presahuje 12 číslic tlačiva.");
    }
    static void CheckPeriod(SingleEntryReportInput input, DateOnly from, DateOnly to, DateOnly previousTo, List<string> issues)
    {
        // The compile date must fall on or after the period end and not after today in Bratislava
        // time. With a period ending 2024-12-31, a date of 2024-12-30 is flagged.
        if (input.CompiledOn is null || input.CompiledOn < to) issues.Add("Zadajte dátum zostavenia v posledný deň obdobia alebo neskôr.");
        else if (input.CompiledOn > DateOnly.FromDateTime(TimeZoneInfo.ConvertTimeBySystemTimeZoneId(DateTime.UtcNow, "Europe/Bratislava")))
            issues.Add("Dátum zostavenia závierky je v budúcnosti.");
        // Only the count of entered rows is compared with the inventory row list, not the row keys
        // themselves.
        if (input.Current.Count != SingleEntryStatements.InventoryRowNumbers.Count) issues.Add("Doplňte inventúrne stavy bežného obdobia vrátane nulových položiek.");
        if (input.PreviousMode != "none" && input.Previous.Count != SingleEntryStatements.InventoryRowNumbers.Count)
            issues.Add("Doplňte údaje z predchádzajúcej závierky alebo označte, že sa porovnávacie údaje nevykazujú.");
        if (from.Year != to.Year) issues.Add("Pre podnikateľa – fyzickú osobu nastavte obdobie v rámci jedného kalendárneho roka.");
        // The previous period must end in the calendar year before the current period starts.
        if (input.PreviousMode != "none" && previousTo.Year != from.Year - 1)
            issues.Add("Skontrolujte dátumy bezprostredne predchádzajúceho obdobia v nastaveniach účtovných rokov.");
    }
    static void CheckIdentification(Company company, List<string> issues)
    {
        // Dots and spaces are stripped before the five-digit check, so "47.11.0" becomes "47110".
        var nace = company.SkNace?.Replace(".", "").Replace(" ", "");
        var (street, number) = Filing.FilingXmlVatReturn.SplitStreet(company.Street);
        if (!Digits(company.Dic, 10)) issues.Add("V nastaveniach firmy zadajte desaťmiestne DIČ.");
        if (!Digits(nace, 5)) issues.Add("V nastaveniach firmy zadajte päťmiestny SK NACE.");
        if (!Digits(company.Zip.Replace(" ", ""), 5)) issues.Add("V nastaveniach firmy zadajte päťmiestne PSČ.");
        // The eight-digit check applies only when a value is present.
        if (!string.IsNullOrWhiteSpace(company.Ico) && !Digits(company.Ico, 8))
            issues.Add("V nastaveniach firmy zadajte osemmiestne IČO alebo nechajte pole prázdne, ak nebolo pridelené.");
        if (string.IsNullOrWhiteSpace(company.Name) || company.Name.Trim().Length > 74) issues.Add("V nastaveniach firmy skontrolujte obchodné meno (1 až 74 znakov).");
        if (string.IsNullOrWhiteSpace(company.City) || company.City.Length > 40 || street.Length > 28 || number.Length > 8)
            issues.Add("V nastaveniach firmy skontrolujte miesto podnikania (obec do 40 znakov, ulica do 28, číslo do 8).");
        // Null phone or email compares as false here, so missing values raise no issue.
        if (company.Phone?.Replace(" ", "").Length > 13 || company.Email?.Length > 37)
            issues.Add("Telefón (do 13 znakov bez medzier) a e-mail (do 37 znakov) sú nepovinné údaje na tlačive. Skontrolujte ich v nastaveniach firmy.");
    }
    static async Task<IReadOnlyDictionary<string, decimal>> SuggestionsAsync(AppDbContext db, Guid companyId, JournalResult journal, DateOnly to)
    {
        // Receivables and payables are suggested only when non-negative and every row on that side
        // is in EUR.
        var overview = await SaldoItems.ComputeAsync(db, to);
        var result = new Dictionary<string, decimal>();
        if (overview.ReceivablesEur >= 0 && overview.Rows.All(s => s.Side != "receivables" || s.Currency == "EUR")) result["08"] = overview.ReceivablesEur;
        if (overview.PayablesEur >= 0 && overview.Rows.All(s => s.Side != "payables" || s.Currency == "EUR")) result["17"] = overview.PayablesEur;
        // When the journal has warnings, only the receivables and payables suggestions are
        // returned.
        if (journal.Warnings.Count > 0) return result;
        result["13"] = journal.Closing.Transit;
        var valuables = await db.ValuableMovements.Where(v => v.CompanyId == companyId && v.Date <= to).Select(v => new { v.Direction, v.Total }).ToListAsync();
        // Cash adds incoming valuable movements and subtracts outgoing ones up to the period end;
        // 500 journal cash with 20 in and 5 out suggests 515.
        var cash = journal.Closing.Cash + valuables.Sum(v => v.Direction == ValuableDirection.In ? v.Total : -v.Total);
        if (cash >= 0) result["10"] = cash;
        var banks = await db.BankAccounts.Where(a => a.CompanyId == companyId).Select(a => new { a.Currency, a.Type }).ToListAsync();
        // The bank balance is suggested only with at most one account, which must be a current
        // account in EUR, and a non-negative closing balance.
        if (banks.Count <= 1 && banks.All(a => a.Currency == "EUR" && a.Type == BankAccountType.Current) && journal.Closing.Bank >= 0)
            result["11"] = journal.Closing.Bank;
        return result;
    }
    /// <summary>
    /// True only for a non-null value of exactly the given length made of ASCII digits.
    /// </summary>
    internal static bool Digits(string? value, int length) => value?.Length == length && value.All(char.IsAsciiDigit);
}
