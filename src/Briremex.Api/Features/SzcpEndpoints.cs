/*
 * Serves HTTP endpoints for four kinds of dimension (cost centers, projects, activities,
 * employees) and a report of costs and revenues broken down by one of them. MapSzcp registers the
 * same generic create, read, update and delete routes once per entity type through MapList, and
 * adds the report route. Writes pass through ValidateAsync, then Apply; every response body is
 * built by ToDto. The report reads journal lines on accounts starting with 5 or 6 in a date range,
 * skipping closing-period entries, and either aggregates them per dimension or lists one
 * dimension's lines with totals.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// SZCP dimenzie: strediská, projekty, činnosti, zamestnanci. Jedna sada
/// endpointov na štyri typy; len projekty nesú partnera, platnosť a stav,
/// zamestnanci pozíciu a e-mail. Dimenziu použitú na účtovných zápisoch
/// alebo dokladoch nemožno zmazať – treba ju označiť ako neaktívnu.
/// </summary>
public static class SzcpEndpoints
{
    /// <summary>
    /// Each call opens its own sub-group, so the four types share identical handlers that differ
    /// only in T and in the kind used for labels, validation and reference checks.
    /// </summary>
    public static void MapSzcp(this RouteGroupBuilder g)
    {
        MapList<CostCenter>(g, "/cost-centers", SzcpKind.CostCenter);
        MapList<Project>(g, "/projects", SzcpKind.Project);
        MapList<Activity>(g, "/activities", SzcpKind.Activity);
        MapList<Employee>(g, "/employees", SzcpKind.Employee);

        // SZCP prehľad – náklady a výnosy (účty tried 5 a 6) podľa zvolenej
        // dimenzie; s parametrom code rozpis zápisov jednej dimenzie
        // („“ alebo „-“ = zápisy bez dimenzie).
        g.MapGet("/reports/szcp", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A missing or unrecognized dimension falls back to cost centers.
            var kind = Szcp.ParseKind(req.Query["dimension"].FirstOrDefault()) ?? SzcpKind.CostCenter;
            var today = DateTime.Today;
            // Missing or unparsable dates default to the current calendar year, from 1 January to
            // 31 December.
            var from = DateOnly.TryParse(req.Query["from"], out var f) ? f : new DateOnly(today.Year, 1, 1);
            var to = DateOnly.TryParse(req.Query["to"], out var t) ? t : new DateOnly(today.Year, 12, 31);
            // names maps every dimension id of the chosen kind, inactive ones included, to its
            // code, name and an active flag; for projects the flag also requires status Open.
            var names = await NamesAsync(db, kind);
            // Any kind not matched by the first three tests is reported as "employee".
            var dim = SzcpKind.CostCenter == kind ? "costCenter"
                : SzcpKind.Project == kind ? "project"
                : SzcpKind.Activity == kind ? "activity" : "employee";

            var code = req.Query["code"].FirstOrDefault();
            // The detail branch runs whenever the code parameter is present at all. An empty value
            // or "-" leaves id null, which selects lines carrying no dimension.
            if (code is not null)
            {
                Guid? id = null;
                if (code is not ("" or "-"))
                {
                    // The code matches regardless of case. With no match, FirstOrDefault on the
                    // dictionary returns a default pair whose Key is Guid.Empty, which the next
                    // line tests for.
                    var hit = names.FirstOrDefault(n => string.Equals(n.Value.Code, code, StringComparison.OrdinalIgnoreCase));
                    if (hit.Key == Guid.Empty) throw ApiException.NotFound($"{Szcp.Label(kind)} {code}");
                    id = hit.Key;
                }
                // All account names are loaded once and looked up in memory; a line whose account
                // has no match gets a null name.
                var accNames = await db.Accounts
                    .ToDictionaryAsync(a => a.Number, a => a.Name);
                // Same period, closing and account-class filter as the aggregate branch, plus
                // equality on the selected dimension column. Ordering by date, entry number and
                // line number keeps the listing stable, and a line without its own text shows the
                // entry description.
                var lines = (await (
                        from l in db.JournalLines
                        join e in db.JournalEntries on l.JournalEntryId equals e.Id
                        where e.Date >= @from && e.Date <= to && e.Period != JournalPeriod.Closing
                              && (l.AccountNumber.StartsWith("5") || l.AccountNumber.StartsWith("6"))
                              && (kind == SzcpKind.CostCenter ? l.CostCenterId == id
                                  : kind == SzcpKind.Project ? l.ProjectId == id
                                  : kind == SzcpKind.Activity ? l.ActivityId == id : l.EmployeeId == id)
                        orderby e.Date, e.Number, l.LineNo
                        select new
                        {
                            e.Date, e.Number, e.Id, e.DocumentNumber, e.Description,
                            l.AccountNumber, l.Text, l.Debit, l.Credit
                        })
                    .ToListAsync())
                    .Select(x => new SzcpReportLine(x.Date, x.Number, x.Id, x.DocumentNumber,
                        x.AccountNumber, accNames.GetValueOrDefault(x.AccountNumber),
                        x.Text ?? x.Description, x.Debit, x.Credit))
                    .ToList();
                // Costs are debit minus credit on class 5 and revenue is credit minus debit on
                // class 6, so normal balances come out positive. Example: a 501 line with debit
                // 100 and credit 20 adds 80 to costs.
                var costs = Money.R2(lines.Where(l => l.AccountNumber.StartsWith("5"))
                    .Sum(l => l.Debit - l.Credit));
                var revenue = Money.R2(lines.Where(l => l.AccountNumber.StartsWith("6"))
                    .Sum(l => l.Credit - l.Debit));
                // id was taken from names, so the indexer finds it; for lines without a dimension
                // the code is null and the name is "(Nedefinované)".
                return Results.Ok(new
                {
                    Dimension = dim, From = from, To = to,
                    Code = id is not null ? names[id.Value].Code : null,
                    Name = id is not null ? names[id.Value].Name : "(Nedefinované)",
                    Lines = lines,
                    Totals = new { Costs = costs, Revenue = revenue, Result = Money.R2(revenue - costs) }
                });
            }

            // Zber riadok po riadku, súčty podľa dimenzie sa rátajú v pamäti.
            var raw = await (
                from l in db.JournalLines
                join e in db.JournalEntries on l.JournalEntryId equals e.Id
                where e.Date >= @from && e.Date <= to && e.Period != JournalPeriod.Closing
                      && (l.AccountNumber.StartsWith("5") || l.AccountNumber.StartsWith("6"))
                select new
                {
                    // All four dimension ids are fetched so one query shape serves every kind; the
                    // id to group by is picked afterwards in memory.
                    CostCenterId = l.CostCenterId, ProjectId = l.ProjectId,
                    ActivityId = l.ActivityId, EmployeeId = l.EmployeeId,
                    AccountNumber = l.AccountNumber, l.Debit, l.Credit
                }).ToListAsync();
            // Each line is reduced to the chosen dimension's id (null when unassigned) and handed
            // with names to SzcpReport.Aggregate, which builds the rows.
            var rows = SzcpReport.Aggregate(raw.Select(x => new SzcpReport.Line(
                    kind == SzcpKind.CostCenter ? x.CostCenterId
                    : kind == SzcpKind.Project ? x.ProjectId
                    : kind == SzcpKind.Activity ? x.ActivityId : x.EmployeeId,
                    x.AccountNumber, x.Debit, x.Credit)), names);
            // Totals are summed from the aggregated rows, not recomputed from the raw lines.
            return Results.Ok(new
            {
                Dimension = dim, From = from, To = to, Rows = rows,
                Totals = new
                {
                    Costs = rows.Sum(r => r.Costs), Revenue = rows.Sum(r => r.Revenue),
                    Result = rows.Sum(r => r.Result)
                }
            });
        });
    }

    /// <summary>Kód, názov a aktivita dimenzií podľa Id – pomocník
    /// spoločný pre prehľad aj voľbu kódu.</summary>
    private static async Task<Dictionary<Guid, (string Code, string Name, bool Active)>> NamesAsync(
        AppDbContext db, SzcpKind kind) => kind switch
    {
        SzcpKind.CostCenter => await db.CostCenters.ToDictionaryAsync(x => x.Id,
            x => (x.Code, x.Name, x.IsActive)),
        SzcpKind.Project => await db.Projects.ToDictionaryAsync(x => x.Id,
            x => (x.Code, x.Name, x.IsActive && x.Status == ProjectStatus.Open)),
        SzcpKind.Activity => await db.Activities.ToDictionaryAsync(x => x.Id,
            x => (x.Code, x.Name, x.IsActive)),
        _ => await db.Employees.ToDictionaryAsync(x => x.Id, x => (x.Code, x.Name, x.IsActive)),
    };

    /// <summary>Zoznam, detail, založenie, úprava a zmazanie jedného typu
    /// dimenzie pod cestou <paramref name="path"/>.</summary>
    private static void MapList<T>(RouteGroupBuilder g, string path, SzcpKind kind)
        where T : SzcpEntity, new()
    {
        // label names the type in not-found and conflict messages.
        var label = Szcp.Label(kind);
        var grp = g.MapGroup(path);

        grp.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            IQueryable<T> q = db.Set<T>();
            // Štandardne len aktívne; neaktívne pribudnú pri `inactive=true`
            // alebo `inactive=1`.
            var inactive = req.Query["inactive"].FirstOrDefault();
            // The comparison is exact, so a missing value or anything other than "true" or "1",
            // such as "True", keeps inactive items out.
            if (inactive is not ("true" or "1"))
                q = q.Where(x => x.IsActive);
            var items = await q.OrderBy(x => x.Code).ToListAsync();
            // Názvy partnerov projektov jedným dopytom pre celý zoznam.
            var pids = items.OfType<Project>().Where(x => x.PartnerId != null)
                .Select(x => x.PartnerId!.Value).Distinct().ToList();
            // partners stays null when no listed project has a partner, and ToDto then leaves
            // partner names null. The lookup ignores query filters, so partners hidden by global
            // filters still show their names.
            var partners = pids.Count > 0
                ? await db.Partners.IgnoreQueryFilters().Where(p => pids.Contains(p.Id))
                    .ToDictionaryAsync(p => p.Id, p => p.Name)
                : null;
            return Results.Ok(items.Select(x => ToDto(x, partners)).ToList());
        });

        grp.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            // An unknown id ends in a NotFound error carrying the type's label.
            var x = await db.Set<T>().FirstOrDefaultAsync(e => e.Id == id)
                    ?? throw ApiException.NotFound(label);
            var partners = await PartnerAsync(db, x);
            return Results.Ok(ToDto(x, partners));
        });

        grp.MapPost("", async (SzcpInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Validation runs before the duplicate check, so a blank code is reported as a
            // validation error rather than a conflict.
            await ValidateAsync(input, kind, db);
            var code = input.Code.Trim();
            // The check uses the trimmed code, the same value Apply stores.
            if (await db.Set<T>().AnyAsync(x => x.Code == code))
                throw ApiException.Conflict($"{label} {code} už existuje.");

            // The company comes from the request context, not from the input.
            var x = new T { CompanyId = companyId };
            Apply(x, input);
            db.Set<T>().Add(x);
            await db.SaveChangesAsync();
            var partners = await PartnerAsync(db, x);
            // The Location header prefixes /api to the group path, and the body matches what the
            // detail route returns.
            return Results.Created($"/api{path}/{x.Id}", ToDto(x, partners));
        });

        grp.MapPut("/{id:guid}", async (Guid id, SzcpInput input, AppDbContext db) =>
        {
            // The input is validated before the record is loaded, so an invalid body is rejected
            // even for an unknown id.
            await ValidateAsync(input, kind, db);
            var x = await db.Set<T>().FirstOrDefaultAsync(e => e.Id == id)
                    ?? throw ApiException.NotFound(label);
            var code = input.Code.Trim();
            // The record itself is excluded, so saving with an unchanged code passes.
            if (await db.Set<T>().AnyAsync(o => o.Code == code && o.Id != id))
                throw ApiException.Conflict($"{label} {code} už existuje.");

            // Apply overwrites every field, including IsActive, so an update must send the full
            // state; omitted project dates or partner become null.
            Apply(x, input);
            await db.SaveChangesAsync();
            var partners = await PartnerAsync(db, x);
            return Results.Ok(ToDto(x, partners));
        });

        grp.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.Set<T>().FirstOrDefaultAsync(e => e.Id == id)
                    ?? throw ApiException.NotFound(label);
            // Any conflict thrown here stops the handler before Remove, so nothing is deleted.
            await EnsureDeletableAsync(db, kind, x);
            db.Set<T>().Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    /// <summary>Odmietne zmazanie pracovníka použitého v mzdových zmluvách
    /// a dimenzie použitej na účtovných zápisoch alebo dokladoch – takú treba
    /// označiť ako neaktívnu.</summary>
    public static async Task EnsureDeletableAsync(AppDbContext db, SzcpKind kind, SzcpEntity x)
    {
        // Employees are first checked against payroll contract revisions, then every kind against
        // Szcp.IsReferencedAsync; the first hit throws.
        if (kind == SzcpKind.Employee
            && await db.PayrollContractRevisions.AnyAsync(r => r.EmployeeId == x.Id))
            throw ApiException.Conflict(
                "Pracovník sa používa v nadväzujúcej evidencii. Označte ho ako neaktívneho.");
        if (await Szcp.IsReferencedAsync(db, kind, x.Id))
            throw ApiException.Conflict(
                $"{Szcp.Label(kind)} {x.Code} je použité na účtovných zápisoch alebo dokladoch – nemožno ho zmazať, označte ho ako neaktívne.");
    }

    /// <summary>Partner projektu získa názov jedným dopytom podľa GUID (bez
    /// filtrov dotazu).</summary>
    private static async Task<Dictionary<Guid, string>?> PartnerAsync(AppDbContext db, SzcpEntity x)
    {
        // Non-projects and projects without a partner return null without touching the database.
        if (x is not Project { PartnerId: { } pid }) return null;
        return await db.Partners.IgnoreQueryFilters().Where(p => p.Id == pid)
            .ToDictionaryAsync(p => p.Id, p => p.Name);
    }

    /// <summary>
    /// Fields that do not apply to the type stay null. The partner name is null when partners is
    /// null or lacks the id. The arguments are positional and must follow SzcpDto's parameter
    /// order.
    /// </summary>
    public static SzcpDto ToDto(SzcpEntity x,
        IReadOnlyDictionary<Guid, string>? partners = null) => x switch
    {
        Project p => new SzcpDto(p.Id, p.Code, p.Name, p.Note, p.IsActive,
            p.PartnerId, p.PartnerId is null ? null : partners?.GetValueOrDefault(p.PartnerId.Value),
            p.DateFrom, p.DateTo, p.Status, null, null),
        Employee e => new SzcpDto(e.Id, e.Code, e.Name, e.Note, e.IsActive, null, null,
            null, null, null, e.Position, e.Email),
        _ => new SzcpDto(x.Id, x.Code, x.Name, x.Note, x.IsActive, null, null, null, null, null, null, null)
    };

    private static async Task ValidateAsync(SzcpInput i, SzcpKind kind, AppDbContext db)
    {
        // Errors are collected per field name so that all problems are reported in one response.
        var e = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Code)) e["code"] = ["Kód je povinný."];
        else if (i.Code.Trim().Length > 20) e["code"] = ["Kód má najviac 20 znakov."];
        if (string.IsNullOrWhiteSpace(i.Name)) e["name"] = ["Názov je povinný."];

        if (kind == SzcpKind.Project)
        {
            // Compared only when both dates are given; equal dates are allowed.
            if (i.DateFrom is { } from && i.DateTo is { } to && to < from)
                e["dateTo"] = ["Dátum „Do“ nesmie byť pred dátumom „Od“."];
            // The existence check queries Partners with its query filters in force, unlike the
            // name lookups used for display.
            if (i.PartnerId is { } pid && !await db.Partners.AnyAsync(p => p.Id == pid))
                e["partnerId"] = ["Partner neexistuje."];
        }
        // A non-blank e-mail only has to contain '@'.
        if (kind == SzcpKind.Employee && !string.IsNullOrWhiteSpace(i.Email) && !i.Email.Contains('@'))
            e["email"] = ["Zadajte platný e-mail."];

        // Throws only when at least one field failed; otherwise the caller goes on to save.
        if (e.Count > 0) throw ApiException.Validation(e);
    }

    private static void Apply(SzcpEntity x, SzcpInput i)
    {
        x.Code = i.Code.Trim();
        x.Name = i.Name.Trim();
        x.IsActive = i.IsActive;
        // Blank notes are stored as null and other notes are trimmed.
        x.Note = string.IsNullOrWhiteSpace(i.Note) ? null : i.Note.Trim();

        switch (x)
        {
            case Project p:
                p.PartnerId = i.PartnerId;
                p.DateFrom = i.DateFrom;
                p.DateTo = i.DateTo;
                // A missing status becomes the enum's default value.
                p.Status = i.Status.GetValueOrDefault();
                break;
            case Employee e:
                // As with notes, blank position and e-mail become null.
                e.Position = string.IsNullOrWhiteSpace(i.Position) ? null : i.Position.Trim();
                e.Email = string.IsNullOrWhiteSpace(i.Email) ? null : i.Email.Trim();
                break;
        }
    }
}
