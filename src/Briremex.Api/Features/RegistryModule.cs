/*
 * Maps the HTTP endpoints for a company's registry journal records: a filtered, sorted and paged
 * list, a per-year summary, a CSV export, reading, creating, updating, deleting and resolving a
 * record. Every handler calls cc.RequireCompany before it touches the database. Every JSON
 * response builds its DTOs from Registry.DocumentNumbersAsync and Registry.ToDto, so records come
 * back with their looked-up document numbers. Create, and an update that changes the registration
 * year, save through Registry.SaveNumberedAsync with that year.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public sealed class RegistryModule : IEndpointModule
{
    public string Prefix => "/registry";
    public string PermissionModule => "fakturacia";

    public void Map(RouteGroupBuilder secured)
    {
        // The group is nested in the secured group passed in, so every route below inherits
        // whatever the caller configured on it.
        var b = secured.MapGroup(Prefix);

        // Zoznam záznamov: filtrovanie, zoradenie, stránkovanie.
        b.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = Registry.Filter(db.RegistryRecords.AsNoTracking(), req);
            // The count runs on the filtered query before sorting and paging, so total is all
            // matching records, not the size of the page.
            var total = await query.CountAsync();
            // The direction must equal "desc" exactly; any other value, including a missing one,
            // sorts ascending.
            var items = await Registry.Sort(query, q.Sort, q.Dir == "desc").Skip(q.Skip).Take(q.Take).ToListAsync();
            // Document numbers are looked up once for the whole page, not once per record.
            var numbers = await Registry.DocumentNumbersAsync(db, items);
            return Results.Ok(new Paged<RegistryRecordDto>(items.Select(x => Registry.ToDto(x, numbers)).ToList(),
                total, q.Page, q.Take));
        }).Produces<Paged<RegistryRecordDto>>();

        // Prehľad rokov s počtom záznamov.
        b.MapGet("/years", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var years = await db.RegistryRecords.AsNoTracking()
                .GroupBy(x => x.Year)
                .Select(g => new { Year = g.Key, Count = g.Count(), Open = g.Sum(x => x.Status == RegistryStatus.Open ? 1 : 0) })
                .OrderByDescending(y => y.Year)
                .ToListAsync();
            return Results.Ok(years.Select(y => new RegistryYearDto(y.Year, y.Count, y.Open)).ToList());
        }).Produces<List<RegistryYearDto>>();

        // CSV export záznamov (zvolený rok alebo celý denník).
        b.MapGet("/export", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Rows are ordered by year, then sequence, and capped at Registry.ExportLimit, so
            // matches beyond the limit are not in the file.
            var items = await Registry.Filter(db.RegistryRecords.AsNoTracking(), req)
                .OrderBy(x => x.Year).ThenBy(x => x.Sequence)
                .Take(Registry.ExportLimit)
                .ToListAsync();
            var numbers = await Registry.DocumentNumbersAsync(db, items);
            // A numeric year parameter such as 2024 puts "2024" in the file name, and a missing or
            // non-numeric one gives "vsetko"; the timestamp suffix uses UTC time.
            var year = int.TryParse(req.Query["year"], out var y) ? y.ToString(System.Globalization.CultureInfo.InvariantCulture) : "vsetko";
            return Results.File(Registry.Csv(items, numbers), "text/csv; charset=utf-8",
                $"registraturny-dennik-{year}-{DateTime.UtcNow:yyyyMMdd-HHmm}.csv");
        });

        b.MapGet("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var r = await db.RegistryRecords.AsNoTracking().FirstOrDefaultAsync(r => r.Id == id)
                    ?? throw ApiException.NotFound("Záznam registratúrneho denníka");
            var numbers = await Registry.DocumentNumbersAsync(db, [r]);
            return Results.Ok(Registry.ToDto(r, numbers));
        }).Produces<RegistryRecordDto>();

        // Manuálne zapísanie záznamu do denníka.
        b.MapPost("", async (RegistryRecordInput input, AppDbContext db, ICompanyContext cc) =>
        {
            // The company id returned by RequireCompany becomes the owner of the new record.
            var companyId = cc.RequireCompany();
            Registry.Validate(input);
            var r = new RegistryRecord { CompanyId = companyId };
            // Poradové číslo sa prideľuje pri uložení podľa roka evidovania.
            await Registry.ApplyAsync(db, r, input);
            db.RegistryRecords.Add(r);
            // The record is added to the context first, then saved through SaveNumberedAsync with
            // the year of the input's registration date.
            await Registry.SaveNumberedAsync(db, r, input.RegisteredAt.Year);
            // r.Id is read only after the save, and it is used for both the Location path and the
            // body.
            return Results.Created($"/api/registry/{r.Id}", Registry.ToDto(r, await Registry.DocumentNumbersAsync(db, [r])));
        }).Produces<RegistryRecordDto>(201);

        b.MapPut("/{id:guid}", async (Guid id, RegistryRecordInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            Registry.Validate(input);
            // The record is tracked (no AsNoTracking), so the changes ApplyAsync makes are written
            // by the save below.
            var r = await db.RegistryRecords.FirstOrDefaultAsync(r => r.Id == id)
                    ?? throw ApiException.NotFound("Záznam registratúrneho denníka");
            await Registry.ApplyAsync(db, r, input);
            // Year is compared after ApplyAsync has run: a different registration year goes
            // through SaveNumberedAsync with the new year, and the same year needs only
            // SaveChangesAsync.
            if (r.Year != input.RegisteredAt.Year)
                await Registry.SaveNumberedAsync(db, r, input.RegisteredAt.Year);
            else
                await db.SaveChangesAsync();
            return Results.Ok(Registry.ToDto(r, await Registry.DocumentNumbersAsync(db, [r])));
        }).Produces<RegistryRecordDto>();

        b.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var r = await db.RegistryRecords.FirstOrDefaultAsync(r => r.Id == id)
                    ?? throw ApiException.NotFound("Záznam registratúrneho denníka");
            // Only archived records are protected; open and resolved records can be deleted.
            if (r.Status == RegistryStatus.Archived)
                throw ApiException.Conflict($"Záznam {r.Number} je uložený (archivovaný) – uložený záznam sa nedá zmazať.", "registry_record_archived");
            db.RegistryRecords.Remove(r);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(204);

        // Vybavenie záznamu.
        b.MapPost("/{id:guid}/resolve", async (Guid id, RegistryResolveInput? input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var r = await db.RegistryRecords.FirstOrDefaultAsync(r => r.Id == id)
                    ?? throw ApiException.NotFound("Záznam registratúrneho denníka");
            // A resolved record and an archived record each produce their own conflict code.
            if (r.Status == RegistryStatus.Resolved)
                throw ApiException.Conflict($"Záznam {r.Number} je už vybavený.", "registry_record_resolved");
            if (r.Status == RegistryStatus.Archived)
                throw ApiException.Conflict($"Záznam {r.Number} je uložený (archivovaný) – už sa nevybavuje.", "registry_record_archived");
            // The body is optional, so a null body or a null ResolvedAt falls back to
            // Registry.Today().
            var resolvedAt = input?.ResolvedAt ?? Registry.Today();
            // The comparison is strict: resolving on the registration date itself passes, and a
            // date one day earlier fails with a validation error keyed "resolvedAt".
            if (resolvedAt < r.RegisteredAt)
                throw ApiException.Validation(new Dictionary<string, string[]> { ["resolvedAt"] = ["Dátum vybavenia nemôže byť pred dátumom evidovania."] });
            r.Status = RegistryStatus.Resolved;
            r.ResolvedAt = resolvedAt;
            await db.SaveChangesAsync();
            return Results.Ok(Registry.ToDto(r, await Registry.DocumentNumbersAsync(db, [r])));
        }).Produces<RegistryRecordDto>();
    }
}
