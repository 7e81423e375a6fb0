/*
 * Serves HTTP endpoints under /properties for a catalog of property definitions, each keyed by
 * scope and code, and for assigning sets of those definitions to target entities identified by
 * scope and target id. The create and update handlers validate input, normalize it through Apply
 * and shape responses through Dto, which also carries how many assignments use each definition.
 * SetAsync replaces a target's assignments as a whole set but only stages changes; its caller
 * saves and then rereads the stored ids. Deleting a definition removes its assignments in the same
 * save.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Vlastnosti — volnotextové štítky priraditeľné k entitám podľa rozsahu. Katalóg
/// (číselník) patrí firme; priradenia držíme v spoločnej tabuľke naprieč entitami (zoznam pre entitu).
/// </summary>
public static class PropertyEndpoints
{
    public static void MapProperties(this RouteGroupBuilder g)
    {
        var grp = g.MapGroup("/properties");
        grp.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = db.PropertyDefinitions.AsQueryable();
            // ParseScope yields null for a missing or unknown value, so a bad scope filter is
            // ignored and every definition is listed instead of failing.
            if (ParseScope(req.Query["scope"]) is { } s) q = q.Where(x => x.Scope == s);
            var list = await q.OrderBy(x => x.Scope).ThenBy(x => x.SortOrder).ThenBy(x => x.Code).ToListAsync();
            // Usage counts for all definitions come from one grouped query; definitions with no
            // assignments are absent from the dictionary, and GetValueOrDefault turns that into 0.
            var used = await db.PropertyAssignments.GroupBy(a => a.PropertyId).Select(gr => new { gr.Key, N = gr.Count() })
                .ToDictionaryAsync(x => x.Key, x => x.N);
            return Results.Ok(list.Select(x => Dto(x, used.GetValueOrDefault(x.Id))).ToList());
        });
        grp.MapPost("", async (PropertyInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            Validate(input);
            var code = input.Code.Trim();
            // Codes must be unique within a scope and are compared after trimming, so " A1 "
            // conflicts with an existing "A1" in the same scope but not in another scope.
            if (await db.PropertyDefinitions.AnyAsync(o => o.Scope == input.Scope && o.Code == code))
                throw ApiException.Conflict($"Vlastnosť s kódom {code} už existuje.");
            var x = new PropertyDefinition { CompanyId = companyId };
            Apply(x, input);
            db.PropertyDefinitions.Add(x);
            await db.SaveChangesAsync();
            // A freshly created definition cannot have assignments yet, so the count is 0 without
            // a query.
            return Results.Created($"/api/properties/{x.Id}", Dto(x, 0));
        });
        grp.MapPut("/{id:guid}", async (Guid id, PropertyInput input, AppDbContext db) =>
        {
            Validate(input);
            var x = await db.PropertyDefinitions.FindAsync(id) ?? throw ApiException.NotFound("Vlastnosť");
            var code = input.Code.Trim();
            // The check uses the stored scope and excludes this record, so saving a definition
            // with its own unchanged code succeeds.
            if (await db.PropertyDefinitions.AnyAsync(o => o.Scope == x.Scope && o.Code == code && o.Id != id))
                throw ApiException.Conflict($"Vlastnosť s kódom {code} už existuje.");
            // Scope is forced back to the stored value, so an update never moves a definition to
            // another scope and its existing assignments keep matching it.
            Apply(x, input with { Scope = x.Scope });
            await db.SaveChangesAsync();
            var used = await db.PropertyAssignments.CountAsync(a => a.PropertyId == id);
            return Results.Ok(Dto(x, used));
        });
        grp.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.PropertyDefinitions.FindAsync(id) ?? throw ApiException.NotFound("Vlastnosť");
            // Assignments are staged for removal together with the definition, so both go out in
            // the single SaveChanges below.
            db.PropertyAssignments.RemoveRange(db.PropertyAssignments.Where(a => a.PropertyId == id));
            db.PropertyDefinitions.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // Priradenia: zoznam pre entitu (?scope=&targetId=) a uloženie množiny vlastností pre entitu.
        grp.MapGet("/assignments", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Unlike the definition list, this query requires a valid scope.
            if (ParseScope(req.Query["scope"]) is not { } scope)
                throw ApiException.BadRequest("Chýba rozsah vlastností (scope).");
            var q = db.PropertyAssignments.Where(a => a.Scope == scope);
            // A missing or malformed targetId is ignored, and rows for every target in the scope
            // are returned.
            if (Guid.TryParse(req.Query["targetId"], out var tid)) q = q.Where(a => a.TargetId == tid);
            // Grouping runs in memory after loading; targets with no assignments produce no row.
            var rows = (await q.ToListAsync()).GroupBy(a => a.TargetId)
                .Select(gr => new PropertyAssignmentRow(gr.Key, gr.Select(a => a.PropertyId).ToList())).ToList();
            return Results.Ok(rows);
        });
        grp.MapPut("/assignments/{scope}/{targetId:guid}", async (string scope, Guid targetId, PropertyAssignmentsInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            if (ParseScope(scope) is not { } s) throw ApiException.BadRequest("Neznámy rozsah vlastností.");
            // A null PropertyIds list is treated as empty, which clears all assignments for the
            // target.
            await SetAsync(db, companyId, s, targetId, input.PropertyIds ?? []);
            await db.SaveChangesAsync();
            var ids = await db.PropertyAssignments.Where(a => a.Scope == s && a.TargetId == targetId).Select(a => a.PropertyId).ToListAsync();
            return Results.Ok(new PropertyAssignmentRow(targetId, ids));
        });
    }

    /// <summary>Nahradí celú množinu vlastností pre entitu (vymaže priradenia, ktoré už nie sú v zozname,
    /// a doplní chýbajúce). Overí, že všetky vlastnosti patria k danému rozsahu.</summary>
    public static async Task SetAsync(AppDbContext db, Guid companyId, PropertyScope scope, Guid targetId, List<Guid> ids)
    {
        // Duplicates are dropped so the count comparison below is exact; for example [a, a, b]
        // becomes [a, b] and needs exactly two matching definitions in this scope.
        var wanted = ids.Distinct().ToList();
        if (await db.PropertyDefinitions.Where(x => x.Scope == scope && wanted.Contains(x.Id)).Select(x => x.Id).ToListAsync() is var valid && valid.Count != wanted.Count)
            throw ApiException.BadRequest("Niektorá z vlastností neexistuje alebo patrí inému rozsahu.");
        var existing = await db.PropertyAssignments.Where(a => a.Scope == scope && a.TargetId == targetId).ToListAsync();
        // Only differences are written: with existing {a, b} and wanted {b, c}, a is removed, c is
        // added and b stays untouched.
        db.PropertyAssignments.RemoveRange(existing.Where(a => !wanted.Contains(a.PropertyId)));
        foreach (var id in wanted.Where(id => existing.All(a => a.PropertyId != id)))
            db.PropertyAssignments.Add(new PropertyAssignment { CompanyId = companyId, PropertyId = id, Scope = scope, TargetId = targetId });
    }

    private static void Validate(PropertyInput input)
    {
        // Whitespace-only values count as missing.
        if (string.IsNullOrWhiteSpace(input.Code)) throw ApiException.BadRequest("Kód vlastnosti je povinný.");
        if (string.IsNullOrWhiteSpace(input.Name)) throw ApiException.BadRequest("Názov vlastnosti je povinný.");
    }

    private static void Apply(PropertyDefinition x, PropertyInput i)
    {
        x.Scope = i.Scope;
        x.Code = i.Code.Trim();
        x.Name = i.Name.Trim();
        // A blank note is stored as null rather than as an empty string.
        x.Note = string.IsNullOrWhiteSpace(i.Note) ? null : i.Note.Trim();
        x.IsActive = i.IsActive;
        x.SortOrder = i.SortOrder;
    }

    private static PropertyDto Dto(PropertyDefinition x, int used) =>
        new(x.Id, x.Scope, x.Code, x.Name, x.Note, x.IsActive, x.SortOrder, used);

    /// <summary>
    /// Parsing ignores case, so "Customer" and "customer" give the same scope.
    /// </summary>
    private static PropertyScope? ParseScope(string? s) => Enum.TryParse<PropertyScope>(s, true, out var v) ? v : null;
}
