/*
 * Maps create, read, update and delete endpoints for price levels under the prefix, and each
 * handler first resolves the current company with RequireCompany. The handlers hand validation,
 * copying input onto the entity, default-flag handling and usage lookup to the PriceLevels helper,
 * then persist with one SaveChangesAsync. Codes are trimmed and upper-cased before the duplicate
 * check, so " vip " and "VIP" collide with a conflict error. Delete deactivates a level that
 * UsedIdsAsync reports as used and removes it otherwise.
 */
using System.Data;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

// Cenové úrovne skladu.
public sealed class PriceLevelsModule : IEndpointModule
{
    public string Prefix => "/price-levels";
    public string PermissionModule => "sklad";

    public void Map(RouteGroupBuilder secured)
    {
        var g = secured.MapGroup(Prefix);
        g.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            await PriceLevels.EnsureDefaultsAsync(db, companyId);
            // The default level comes first, then the rest sorted by code ascending.
            var levels = await db.PriceLevels.OrderByDescending(x => x.IsDefault).ThenBy(x => x.Code).ToListAsync();
            var used = await PriceLevels.UsedIdsAsync(db, companyId);
            // The used set is fetched once for the whole list, and each DTO flags whether its id
            // is in that set.
            return levels.Select(x => PriceLevels.ToDto(x, used.Contains(x.Id))).ToList();
        }).Produces<List<PriceLevelDto>>(200);

        g.MapPost("", async (PriceLevelInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            await PriceLevels.EnsureDefaultsAsync(db, companyId);
            PriceLevels.Validate(input);
            var code = input.Code.Trim().ToUpperInvariant();
            if (await db.PriceLevels.AnyAsync(o => o.Code == code))
                throw ApiException.Conflict($"Cenová úroveň s kódom {code} už existuje.", "price_level_code_exists");
            var e = new PriceLevel { CompanyId = companyId };
            PriceLevels.Apply(e, input);
            db.PriceLevels.Add(e);
            // Runs before SaveChangesAsync, so the insert and the default reassignment are saved
            // in the same call.
            if (e.IsDefault) await PriceLevels.SetDefaultAsync(db, companyId, e);
            await db.SaveChangesAsync();
            // A just-created level is reported as unused.
            return Results.Created($"/api/price-levels/{e.Id}", PriceLevels.ToDto(e, false));
        }).Produces<PriceLevelDto>(201);

        g.MapPut("/{id:guid}", async (Guid id, PriceLevelInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            PriceLevels.Validate(input);
            var e = await db.PriceLevels.FindAsync(id) ?? throw ApiException.NotFound("Cenová úroveň");
            var code = input.Code.Trim().ToUpperInvariant();
            // Excluding the level's own id lets it be resaved with its current code without a
            // conflict.
            if (await db.PriceLevels.AnyAsync(o => o.Code == code && o.Id != id))
                throw ApiException.Conflict($"Cenová úroveň s kódom {code} už existuje.", "price_level_code_exists");
            // Captured before Apply overwrites IsDefault, so turning the flag off can be detected
            // and ClearDefaultAsync called.
            var wasDefault = e.IsDefault;
            PriceLevels.Apply(e, input);
            if (e.IsDefault) await PriceLevels.SetDefaultAsync(db, companyId, e);
            else if (wasDefault) await PriceLevels.ClearDefaultAsync(db, companyId, e);
            await db.SaveChangesAsync();
            // Usage is queried after saving to fill the returned DTO's used flag.
            var used = await PriceLevels.UsedIdsAsync(db, companyId);
            return Results.Ok(PriceLevels.ToDto(e, used.Contains(e.Id)));
        }).Produces<PriceLevelDto>(200);

        // Použitá → deaktivuje sa; nepoužitá → zmaže.
        g.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var e = await db.PriceLevels.FindAsync(id) ?? throw ApiException.NotFound("Cenová úroveň");
            var used = await PriceLevels.UsedIdsAsync(db, companyId);
            if (used.Contains(id))
            {
                // A used level is kept and only marked inactive, and it returns 200 with a result
                // instead of 204.
                e.IsActive = false;
                if (e.IsDefault) await PriceLevels.ClearDefaultAsync(db, companyId, e);
                await db.SaveChangesAsync();
                return Results.Ok(new PriceLevelDeleteResult(true));
            }
            // The default flag is also cleared before an unused default level is removed.
            if (e.IsDefault) await PriceLevels.ClearDefaultAsync(db, companyId, e);
            db.PriceLevels.Remove(e);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces<PriceLevelDeleteResult>(200).Produces(204);
    }
}
