/*
 * Exposes HTTP endpoints for valuables: a catalogue of valuable types and a log of incoming and
 * outgoing movements whose quantities form a running stock per type. The type and stock listings
 * first seed four default types when no type exists. Creating a movement fills defaults from its
 * type, numbers it within its year and rejects an outflow larger than the current stock. It can
 * post the movement at once, or the movement can be posted later. Posting builds a two-line
 * journal entry, adds any missing accounts and links the entry back to the movement. Deleting a
 * movement also removes its entry unless that entry is locked.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

// Ceniny (stravné lístky, známky, kolky). Druhy ceniny + pohyby (príjem/výdaj) so skladovou evidenciou;
// pohyb sa môže zaúčtovať (príjem MD účet ceniny / DAL protiúčet, výdaj MD protiúčet / DAL účet ceniny).
public static class ValuableEndpoints
{
    // Predvolené druhy ceniny.
    public static readonly (string code, string name, decimal nominal, string expenseAccount)[] DefaultTypes =
    [
        ("SL", "Stravné lístky", 6.00m, "527.000"),
        ("PZ", "Poštové známky", 1.00m, "518.000"),
        ("KO", "Kolky", 10.00m, "518.000"),
        ("DZ", "Diaľničné známky", 60.00m, "518.000"),
    ];

    /// <summary>
    /// Registers the type routes under /valuable-types and the stock and movement routes under
    /// /valuables on the given group.
    /// </summary>
    public static void MapValuables(this RouteGroupBuilder g)
    {
        var types = g.MapGroup("/valuable-types");
        types.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Seeding before the query means the first listing returns the four DefaultTypes
            // rather than an empty list.
            await EnsureDefaultsAsync(db, companyId);
            return Results.Ok((await db.ValuableTypes.OrderBy(x => x.Code).ToListAsync()).Select(ToDto).ToList());
        });
        types.MapPost("", async (ValuableTypeInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            Validate(input);
            // The code is normalized the same way Apply stores it, so "sl " and "SL" collide in
            // the duplicate check.
            var code = input.Code.Trim().ToUpperInvariant();
            if (await db.ValuableTypes.AnyAsync(x => x.Code == code))
                throw ApiException.Conflict($"Druh ceniny s kódom {code} už existuje.");
            var x = new ValuableType { CompanyId = companyId };
            Apply(x, input);
            db.ValuableTypes.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/valuable-types/{x.Id}", ToDto(x));
        });
        types.MapPut("/{id:guid}", async (Guid id, ValuableTypeInput input, AppDbContext db) =>
        {
            Validate(input);
            var x = await db.ValuableTypes.FindAsync(id) ?? throw ApiException.NotFound("Druh ceniny");
            var code = input.Code.Trim().ToUpperInvariant();
            // The record's own id is excluded, so saving a type without changing its code is not
            // reported as a conflict.
            if (await db.ValuableTypes.AnyAsync(o => o.Code == code && o.Id != id))
                throw ApiException.Conflict($"Druh ceniny s kódom {code} už existuje.");
            Apply(x, input);
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x));
        });
        types.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.ValuableTypes.FindAsync(id) ?? throw ApiException.NotFound("Druh ceniny");
            // A type referenced by any movement cannot be removed; the message points to clearing
            // IsActive instead.
            if (await db.ValuableMovements.AnyAsync(m => m.TypeId == id))
                throw ApiException.Conflict("Druh ceniny má pohyby – namiesto zmazania ho označte ako neaktívny.");
            db.ValuableTypes.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        var movements = g.MapGroup("/valuables");
        movements.MapGet("/stock", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            await EnsureDefaultsAsync(db, companyId);
            return Results.Ok(await StockAsync(db));
        });
        movements.MapGet("/movements", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = db.ValuableMovements.AsQueryable();
            // Each filter applies only when its query value parses; a missing or unparsable value
            // is ignored rather than rejected, and direction parsing ignores case.
            if (Guid.TryParse(req.Query["typeId"], out var typeId)) query = query.Where(m => m.TypeId == typeId);
            if (Enum.TryParse<ValuableDirection>(req.Query["direction"], true, out var dir))
                query = query.Where(m => m.Direction == dir);
            if (DateOnly.TryParse(req.Query["from"], out var from)) query = query.Where(m => m.Date >= from);
            if (DateOnly.TryParse(req.Query["to"], out var to)) query = query.Where(m => m.Date <= to);
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var s = q.Search.Trim();
                // Search matches the text or the employee name; the null check keeps rows without
                // an employee out of the Contains call.
                query = query.Where(m => m.Text.Contains(s) || (m.EmployeeName != null && m.EmployeeName.Contains(s)));
            }
            // The total is counted after filtering but before sorting and paging, so it covers all
            // matching rows, not just the page.
            var total = await query.CountAsync();
            // Unlisted combinations, including date ascending and total with a direction other
            // than asc or desc, fall back to date then number ascending; number sorts ascending
            // for any direction except desc.
            query = (q.Sort, q.Dir) switch
            {
                ("date", "desc") => query.OrderByDescending(m => m.Date).ThenByDescending(m => m.Number),
                ("total", "asc") => query.OrderBy(m => m.Total),
                ("total", "desc") => query.OrderByDescending(m => m.Total),
                ("number", "desc") => query.OrderByDescending(m => m.Number),
                ("number", _) => query.OrderBy(m => m.Number),
                _ => query.OrderBy(m => m.Date).ThenBy(m => m.Number),
            };
            var page = await query.Skip(q.Skip).Take(q.Take).ToListAsync();
            return Results.Ok(new Paged<ValuableMovementDto>(await ToDtosAsync(db, page), total, q.Page, q.Take));
        });
        movements.MapGet("/movements/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var m = await db.ValuableMovements.FindAsync(id) ?? throw ApiException.NotFound("Pohyb ceniny");
            return Results.Ok((await ToDtosAsync(db, [m])).Single());
        });
        movements.MapPost("/movements", async (ValuableMovementInput input, AppDbContext db, ICompanyContext cc, DocumentService docs) =>
        {
            var companyId = cc.RequireCompany();
            // The type is looked up before input validation, so a missing type is reported first,
            // as a bad request rather than not found.
            var type = await db.ValuableTypes.FindAsync(input.TypeId)
                ?? throw ApiException.BadRequest("Vyberte druh ceniny.");
            Validate(input);
            // A null UnitValue falls back to the type's nominal value.
            var m = new ValuableMovement
            {
                CompanyId = companyId, TypeId = type.Id, Date = input.Date, Direction = input.Direction,
                Quantity = input.Quantity,
                UnitValue = Money.R2(input.UnitValue ?? type.NominalValue),
            };
            // Total is quantity times unit value, e.g. 20 pieces at 6.00 give 120.00.
            m.Total = Money.R2(m.Quantity * m.UnitValue);
            m.Text = string.IsNullOrWhiteSpace(input.Text) ? DefaultText(input.Direction, type) : input.Text.Trim();
            m.PartnerId = input.PartnerId;
            m.EmployeeName = string.IsNullOrWhiteSpace(input.EmployeeName) ? null : input.EmployeeName.Trim();
            m.CounterAccount = CounterAccount(input, type);
            // Numbers restart each calendar year: with movements 1 to 7 in that year the next is
            // 8; with none, MaxAsync yields null, null + 1 stays null and ?? gives 1.
            m.Number = await db.ValuableMovements.Where(x => x.Date.Year == input.Date.Year).MaxAsync(x => (int?)x.Number) + 1 ?? 1;
            if (input.Direction == ValuableDirection.Out)
            {
                // Stock is read from saved movements before this one is added: with 10 on hand, an
                // outflow of 12 is rejected while 10 is allowed.
                var stock = await QuantityAsync(db, type.Id);
                if (stock < m.Quantity)
                    throw ApiException.BadRequest($"Na sklade je iba {stock:0.##} ks ceniny {type.Name}, výdaj {m.Quantity:0.##} ks nie je možný.");
            }
            db.ValuableMovements.Add(m);
            // Posting happens before the single SaveChangesAsync, so the movement, any added
            // accounts and its journal link are saved together.
            if (input.Post) await PostAsync(db, docs, m, type);
            await db.SaveChangesAsync();
            return Results.Created($"/api/valuables/movements/{m.Id}", (await ToDtosAsync(db, [m])).Single());
        });
        movements.MapPost("/movements/{id:guid}/post", async (Guid id, AppDbContext db, DocumentService docs) =>
        {
            var m = await db.ValuableMovements.FindAsync(id) ?? throw ApiException.NotFound("Pohyb ceniny");
            // A movement already linked to an entry cannot be posted a second time.
            if (m.JournalEntryId != null) throw ApiException.Conflict("Pohyb je už zaúčtovaný.");
            var type = await db.ValuableTypes.FindAsync(m.TypeId) ?? throw ApiException.NotFound("Druh ceniny");
            await PostAsync(db, docs, m, type);
            await db.SaveChangesAsync();
            return Results.Ok((await ToDtosAsync(db, [m])).Single());
        });
        movements.MapDelete("/movements/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var m = await db.ValuableMovements.FindAsync(id) ?? throw ApiException.NotFound("Pohyb ceniny");
            if (m.JournalEntryId is { } jid)
            {
                // If the linked entry no longer exists, the movement is still deleted.
                var entry = await db.JournalEntries.Include(e => e.Lines).FirstOrDefaultAsync(e => e.Id == jid);
                if (entry is not null)
                {
                    // A locked entry blocks deleting the movement.
                    if (entry.IsLocked) throw ApiException.Conflict("Zápis pohybu je v uzavretom období.");
                    db.JournalEntries.Remove(entry);
                }
            }
            // Removing an inflow must not leave stock negative: with 50 received and 30 issued,
            // deleting a 30-piece inflow leaves -10 and fails. The entry removal above is not
            // saved when this throws, because SaveChangesAsync comes after.
            if (m.Direction == ValuableDirection.In && await QuantityAsync(db, m.TypeId) - m.Quantity < 0)
                throw ApiException.Conflict("Po zmazaní príjmu by bol stav ceniny záporný – najprv zmažte výdaje.");
            db.ValuableMovements.Remove(m);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    public static async Task EnsureDefaultsAsync(AppDbContext db, Guid companyId)
    {
        // Seeds only when no type exists; every default gets account 213.000 and its listed
        // expense account.
        if (await db.ValuableTypes.AnyAsync()) return;
        foreach (var (code, name, nominal, expense) in DefaultTypes)
            db.ValuableTypes.Add(new ValuableType { CompanyId = companyId, Code = code, Name = name, NominalValue = nominal, Account = "213.000", ExpenseAccount = expense });
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Loads all types and all movements in two queries and splits the movements per type in
    /// memory, so a type without movements still appears, with zero figures.
    /// </summary>
    public static async Task<List<ValuableStockDto>> StockAsync(AppDbContext db)
    {
        var types = await db.ValuableTypes.OrderBy(x => x.Code).ToListAsync();
        var moves = await db.ValuableMovements.ToListAsync();
        return types.Select(t =>
        {
            var mine = moves.Where(m => m.TypeId == t.Id);
            return Stock(t, mine);
        }).ToList();
    }

    /// <summary>
    /// Balances are inflows minus outflows: 100 in at 6.00 (600.00) and 30 out at 6.00 (180.00)
    /// give 70 pieces worth 420.00. Values come from stored totals, not from the nominal.
    /// </summary>
    public static ValuableStockDto Stock(ValuableType t, IEnumerable<ValuableMovement> moves)
    {
        var ms = moves.ToList();
        var inQty = ms.Where(m => m.Direction == ValuableDirection.In).Sum(m => m.Quantity);
        var outQty = ms.Where(m => m.Direction == ValuableDirection.Out).Sum(m => m.Quantity);
        var inVal = Money.R2(ms.Where(m => m.Direction == ValuableDirection.In).Sum(m => m.Total));
        var outVal = Money.R2(ms.Where(m => m.Direction == ValuableDirection.Out).Sum(m => m.Total));
        return new ValuableStockDto(t.Id, t.Code, t.Name, t.NominalValue, t.Account,
            inQty, outQty, inQty - outQty, inVal, outVal, Money.R2(inVal - outVal));
    }

    /// <summary>
    /// Sums all saved movements of one type in the database; movements added to the context but not
    /// yet saved are not counted.
    /// </summary>
    private static async Task<decimal> QuantityAsync(AppDbContext db, Guid typeId)
    {
        var ins = await db.ValuableMovements.Where(m => m.TypeId == typeId && m.Direction == ValuableDirection.In).SumAsync(m => m.Quantity);
        var outs = await db.ValuableMovements.Where(m => m.TypeId == typeId && m.Direction == ValuableDirection.Out).SumAsync(m => m.Quantity);
        return ins - outs;
    }

    public static async Task PostAsync(AppDbContext db, DocumentService docs, ValuableMovement m, ValuableType type)
    {
        // Checks through the document service that the movement's date lies in an open period
        // before anything is built.
        await docs.EnsureOpenPeriodAsync(m.Date);
        var label = $"{(m.Direction == ValuableDirection.In ? "Príjem" : "Výdaj")} {type.Name} {m.Quantity:0.##} ks × {m.UnitValue:0.00}";
        // An inflow debits the type's account and credits the counter account, carrying the
        // partner; an outflow debits the counter account and credits the type's account without a
        // partner. Both lines carry the movement total, so the entry balances.
        List<JournalLine> lines = m.Direction == ValuableDirection.In
            ? [DocumentService.Line(type.Account, m.Total, 0, m.PartnerId, label), DocumentService.Line(m.CounterAccount, 0, m.Total, m.PartnerId, label)]
            : [DocumentService.Line(m.CounterAccount, m.Total, 0, null, label), DocumentService.Line(type.Account, 0, m.Total, null, label)];
        // Missing account numbers are added to the context before the entry that uses them is
        // created.
        await EnsureAccounts(db, m.CompanyId, lines);
        var entry = await docs.CreateEntryAsync(m.Date, "Ceniny – " + label, lines, null, $"{type.Code} {m.Text} {m.EmployeeName}", true);
        // The link is only set here; the caller's SaveChangesAsync persists it.
        m.JournalEntryId = entry.Id;
    }

    private static string DefaultText(ValuableDirection d, ValuableType t) =>
        d == ValuableDirection.In ? "Príjem – " + t.Name : "Výdaj – " + t.Name;

    private static string CounterAccount(ValuableMovementInput i, ValuableType t)
    {
        var acc = i.CounterAccount?.Trim();
        // A blank counter account defaults to 211.000 for inflows and to the type's expense
        // account for outflows.
        if (string.IsNullOrEmpty(acc)) return i.Direction == ValuableDirection.In ? "211.000" : t.ExpenseAccount;
        if (!IsAccount(acc)) throw ApiException.Validation(new() { ["counterAccount"] = ["Účet zadajte v tvare 211.000."] });
        return acc;
    }

    /// <summary>
    /// Accepts three digits with an optional dot and three more digits: 211 and 211.000 pass,
    /// 211.00 and 2110 fail.
    /// </summary>
    private static bool IsAccount(string s) => Regex.IsMatch(s, @"^\d{3}(\.\d{3})?$");

    private static void Validate(ValuableTypeInput i)
    {
        var errors = new Dictionary<string, string[]>();
        // Errors are collected for every field and thrown once, so the client sees all problems
        // together; the length limit applies to the trimmed code.
        if (string.IsNullOrWhiteSpace(i.Code)) errors["code"] = ["Kód je povinný."];
        else if (i.Code.Trim().Length > 10) errors["code"] = ["Kód má najviac 10 znakov."];
        if (string.IsNullOrWhiteSpace(i.Name)) errors["name"] = ["Názov je povinný."];
        if (i.NominalValue < 0) errors["nominalValue"] = ["Nominálna hodnota nesmie byť záporná."];
        if (!string.IsNullOrWhiteSpace(i.Account) && !IsAccount(i.Account.Trim())) errors["account"] = ["Účet zadajte v tvare 213.000."];
        if (!string.IsNullOrWhiteSpace(i.ExpenseAccount) && !IsAccount(i.ExpenseAccount.Trim())) errors["expenseAccount"] = ["Účet zadajte v tvare 527.000."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    private static void Validate(ValuableMovementInput i)
    {
        var errors = new Dictionary<string, string[]>();
        if (i.Quantity <= 0) errors["quantity"] = ["Množstvo musí byť kladné."];
        // A null unit value passes and later falls back to the type's nominal value; zero is
        // allowed, only negatives are rejected.
        if (i.UnitValue is < 0) errors["unitValue"] = ["Nominál nesmie byť záporný."];
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    private static void Apply(ValuableType x, ValuableTypeInput i)
    {
        x.Code = i.Code.Trim().ToUpperInvariant();
        x.Name = i.Name.Trim();
        x.NominalValue = Money.R2(i.NominalValue);
        // Blank accounts take defaults, 213.000 for the type's account and 518.000 for expenses.
        x.Account = string.IsNullOrWhiteSpace(i.Account) ? "213.000" : i.Account.Trim();
        x.ExpenseAccount = string.IsNullOrWhiteSpace(i.ExpenseAccount) ? "518.000" : i.ExpenseAccount.Trim();
        x.IsActive = i.IsActive;
    }

    private static ValuableTypeDto ToDto(ValuableType x) =>
        new(x.Id, x.Code, x.Name, x.NominalValue, x.Account, x.ExpenseAccount, x.IsActive);

    private static async Task<List<ValuableMovementDto>> ToDtosAsync(AppDbContext db, List<ValuableMovement> items)
    {
        // Types and partners are loaded once for the whole list into dictionaries keyed by id,
        // instead of one query per movement.
        var typeIds = items.Select(m => m.TypeId).Distinct().ToList();
        var types = await db.ValuableTypes.Where(t => typeIds.Contains(t.Id)).ToDictionaryAsync(t => t.Id);
        var partnerIds = items.Where(m => m.PartnerId != null).Select(m => m.PartnerId!.Value).Distinct().ToList();
        // The partner query is skipped when no movement has a partner.
        var partners = partnerIds.Count == 0
            ? new Dictionary<Guid, string>()
            : await db.Partners.Where(p => partnerIds.Contains(p.Id)).ToDictionaryAsync(p => p.Id, p => p.Name);
        return items.Select(m =>
        {
            types.TryGetValue(m.TypeId, out var t);
            // A missing type yields empty code and name and an unknown partner a null name; the
            // last flag reports whether the movement is posted.
            return new ValuableMovementDto(m.Id, m.Number, m.Date, m.TypeId, t?.Code ?? "", t?.Name ?? "", m.Direction,
                m.Quantity, m.UnitValue, m.Total, m.Text, m.PartnerId, m.PartnerId is { } pid && partners.TryGetValue(pid, out var n) ? n : null,
                m.EmployeeName, m.CounterAccount, m.JournalEntryId, m.JournalEntryId != null);
        }).ToList();
    }

    internal static async Task EnsureAccounts(AppDbContext db, Guid companyId, List<JournalLine> lines)
    {
        // Existing account numbers are loaded into a set; each missing number is added once, with
        // a fixed name, even if several lines use it. Nothing is saved here.
        var existing = await db.Accounts.Select(a => a.Number).ToHashSetAsync();
        foreach (var acc in lines.Select(l => l.AccountNumber).Distinct().Where(a => !existing.Contains(a)))
            db.Accounts.Add(new Account { CompanyId = companyId, Number = acc, Name = "Doplnený účet", Type = AccountTypeFor(acc) });
    }

    /// <summary>
    /// Classifies by first digit, and for 3 and 4 by the first two: 213.000 and 311.000 are assets,
    /// 321.000 a liability, 411.000 equity and 461.000 a liability; 5 and any other unlisted digit
    /// fall to expense.
    /// </summary>
    internal static AccountType AccountTypeFor(string acc) => acc[0] switch
    {
        '0' or '1' or '2' => AccountType.Asset,
        '3' => acc.StartsWith("31") || acc.StartsWith("33") || acc.StartsWith("35") || acc.StartsWith("38") ? AccountType.Asset : AccountType.Liability,
        '4' => acc.StartsWith("41") || acc.StartsWith("42") || acc.StartsWith("43") ? AccountType.Equity : AccountType.Liability,
        '6' => AccountType.Expense,
        '7' => AccountType.Revenue,
        _ => AccountType.Expense,
    };
}
