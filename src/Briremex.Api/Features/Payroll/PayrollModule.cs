/*
 * Serves HTTP endpoints for payroll contract terms, stored as append-only revisions grouped by a
 * contract key, each revision carrying a version number. The route group sits behind a filter that
 * turns away companies without payroll enabled. The list endpoint returns the highest version per
 * key, history returns every version, and the PDF endpoint renders one version. SaveAsync
 * validates the terms and checks the caller's expected version against the latest stored one. It
 * then inserts the next version and never updates an existing row.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Payroll;

public sealed class PayrollContractsModule : IEndpointModule
{
    public string Prefix => "/payroll/contracts";
    public string PermissionModule => "mzdy";

    public void Map(RouteGroupBuilder secured)
    {
        // Runs before every endpoint in the group. It resolves the current company, rejects it
        // unless its PayrollEnabled flag is set, and marks responses "private, no-store" so salary
        // data is not kept by caches.
        var group = secured.MapGroup(Prefix).AddEndpointFilter(async (context, next) =>
        {
            var db = context.HttpContext.RequestServices.GetRequiredService<AppDbContext>();
            var cc = context.HttpContext.RequestServices.GetRequiredService<ICompanyContext>();
            var companyId = cc.RequireCompany();
            if (!await db.Companies.AnyAsync(c => c.Id == companyId && c.PayrollEnabled))
                throw ApiException.Forbidden("Pre túto firmu nie je zapnutý modul Mzdy.");
            context.HttpContext.Response.Headers.CacheControl = "private, no-store";
            return await next(context);
        });

        // Lists only active employees, projected to id, name, code and position.
        group.MapGet("/people", async (AppDbContext db) => Results.Ok(await db.Employees.AsNoTracking()
            .Where(x => x.IsActive).OrderBy(x => x.Name).Select(x => new { x.Id, x.Name, x.Code, x.Position }).ToListAsync()));

        group.MapGet("", async (AppDbContext db, DateOnly? asOf) =>
        {
            var revisions = db.PayrollContractRevisions.AsNoTracking().AsQueryable();
            // The date filter is applied before the latest-version subquery, which reads the same
            // filtered set. For example, with version 1 effective in January and version 2 in
            // March, asOf in February returns version 1. Because SaveAsync keeps EffectiveFrom
            // non-decreasing, the highest remaining version is the newest terms in force by that
            // date.
            if (asOf is { } date)
                revisions = revisions.Where(x => x.EffectiveFrom <= date);
            // Contract effective dates describe payroll terms, not organizational occupancy.
            // Overlapping roles are visible here and must be resolved by explicit payroll work.
            var rows = await (from row in revisions
                              where !revisions.Any(other => other.ContractKey == row.ContractKey && other.Version > row.Version)
                              join person in db.Employees on row.EmployeeId equals person.Id
                              orderby person.Name, row.StartsOn, row.ContractKey
                              select new
                              {
                                  contract = row,
                                  employeeCode = person.Code,
                                  employeeName = person.Name
                              }).ToListAsync();
            return Results.Ok(rows);
        });

        group.MapGet("/{key:guid}/history", async (Guid key, AppDbContext db) =>
        {
            var versions = await db.PayrollContractRevisions.AsNoTracking()
                .Where(x => x.ContractKey == key).OrderByDescending(x => x.Version).ToListAsync();
            // An empty result means no revision exists for the key, so the endpoint returns 404
            // rather than an empty list.
            return versions.Count == 0 ? Results.NotFound() : Results.Ok(versions);
        });

        group.MapGet("/{key:guid}/versions/{version:int}/pdf", async (Guid key, int version, AppDbContext db) =>
        {
            var row = await db.PayrollContractRevisions.AsNoTracking()
                .SingleOrDefaultAsync(x => x.ContractKey == key && x.Version == version)
                ?? throw ApiException.NotFound("Verzia pracovného pomeru");
            // SingleAsync throws if the referenced employee or company row is absent, unlike the
            // NotFound raised for an unknown version.
            var person = await db.Employees.AsNoTracking().SingleAsync(x => x.Id == row.EmployeeId);
            var company = await db.Companies.AsNoTracking().SingleAsync(x => x.Id == row.CompanyId);
            var pdf = PayrollContractPdf.Render(company, person, row);
            return Results.File(pdf, "application/pdf", $"pracovny-pomer-v{version}.pdf");
        });

        // Creation and change share one route. A new contract is a PUT to an unused key with
        // ExpectedVersion 0.
        group.MapPut("/{key:guid}", async (Guid key, ContractTerms input, AppDbContext db, ICompanyContext cc) => Results.Ok(await SaveAsync(db, cc, key, input)));
    }

    public static async Task<PayrollContractRevision> SaveAsync(AppDbContext db, ICompanyContext cc, Guid key, ContractTerms input)
    {
        // The company from the request context must be non-empty and match the company the
        // DbContext is bound to.
        var companyId = cc.RequireCompany(); if (companyId == Guid.Empty || db.CurrentCompanyId != companyId) throw ApiException.Forbidden("Vyberte firmu.");
        if (key == Guid.Empty || input.EmployeeId == Guid.Empty) throw ApiException.BadRequest("Vyberte pracovníka.");
        if (string.IsNullOrWhiteSpace(input.Position) || input.Position.Trim().Length > 160) throw ApiException.BadRequest("Uveďte pracovnú pozíciu v rozsahu 1 až 160 znakov.");
        // Amounts with more than two decimals fail the rounding comparison, e.g. 1234.567 rounds
        // to 1234.57 and is rejected.
        if (input.MonthlyGross <= 0 || input.MonthlyGross > 999_999_999_999.99m || Math.Round(input.MonthlyGross, 2) != input.MonthlyGross) throw ApiException.BadRequest("Zadajte kladnú mesačnú mzdu s najviac dvoma desatinnými miestami.");
        if (input.WeeklyHours <= 0 || input.WeeklyHours > 40 || Math.Round(input.WeeklyHours, 2) != input.WeeklyHours) throw ApiException.BadRequest("Zadajte týždenný úväzok do 40 hodín s najviac dvoma desatinnými miestami.");
        // && binds tighter than ||, so each pattern test pairs with its own comparison. The rules
        // are: StartsOn is set, EffectiveFrom is not before StartsOn, FixedUntil and EndedOn are
        // not before EffectiveFrom, and EndedOn is not after FixedUntil when both are given.
        if (default(DateOnly) == input.StartsOn || input.EffectiveFrom < input.StartsOn || input.FixedUntil is { } until && until < input.EffectiveFrom || input.EndedOn is { } ended && ended < input.EffectiveFrom || input.EndedOn is { } termination && input.FixedUntil is { } agreed && termination > agreed) throw ApiException.BadRequest("Skontrolujte nástup, účinnosť zmeny, dohodnutý koniec a skutočné skončenie pomeru.");
        if ((input.Reason?.Trim().Length ?? 0) > 500) throw ApiException.BadRequest("Dôvod môže mať najviac 500 znakov.");
        var previous = await db.PayrollContractRevisions.AsNoTracking().Where(r => r.ContractKey == key).OrderByDescending(r => r.Version).FirstOrDefaultAsync();
        // Optimistic concurrency: if the latest stored version is 3 and the client sends 2, the
        // save is rejected with a conflict instead of overwriting newer terms.
        if ((previous?.Version ?? 0) != input.ExpectedVersion) throw ApiException.Conflict("Podmienky sa zmenili. Obnovte zoznam a skontrolujte najnovšiu verziu.", "contract_version");
        if (previous is null)
        {
            // A first revision must take effect on the start date and needs an active employee.
            // Later revisions skip the active check.
            if (input.EffectiveFrom != input.StartsOn) throw ApiException.BadRequest("Prvé podmienky platia odo dňa nástupu.");
            // Later revisions may describe the length of service. Deactivation itself
            // must never invalidate the already-recorded historical contract terms.
            if (!await db.Employees.AnyAsync(e => e.Id == input.EmployeeId && e.IsActive)) throw ApiException.NotFound("Aktívny pracovník");
        }
        else
        {
            // Employee and start date are fixed for the life of a contract key.
            if (input.EmployeeId != previous.EmployeeId || input.StartsOn != previous.StartsOn) throw ApiException.BadRequest("Pracovník a dátum nástupu musia zodpovedať evidovanému pomeru.");
            // An equal date is allowed, so a correction can replace the last change on the same
            // effective day.
            if (input.EffectiveFrom < previous.EffectiveFrom) throw ApiException.BadRequest("Zmena musí mať účinnosť najskôr v deň poslednej evidovanej zmeny.");
            if (string.IsNullOrWhiteSpace(input.Reason)) throw ApiException.BadRequest("Uveďte dôvod zmeny alebo opravy.");
        }
        // A null Reason is stored as an empty string. A missing user email throws while the row is
        // still being built, before anything is added to the context.
        var row = new PayrollContractRevision {
            CompanyId = companyId, ContractKey = key, Version = (previous?.Version ?? 0) + 1,
            EmployeeId = input.EmployeeId, StartsOn = input.StartsOn, EffectiveFrom = input.EffectiveFrom,
            FixedUntil = input.FixedUntil, EndedOn = input.EndedOn, Position = input.Position.Trim(),
            MonthlyGross = input.MonthlyGross, WeeklyHours = input.WeeklyHours, Reason = input.Reason?.Trim() ?? "",
            RecordedAtUtc = DateTime.UtcNow, RecordedBy = cc.UserEmail ?? throw ApiException.Forbidden("Uloženie vyžaduje identifikovaného autora.")
        };
        db.PayrollContractRevisions.Add(row);
        await db.SaveChangesAsync();
        return row;
    }
}
