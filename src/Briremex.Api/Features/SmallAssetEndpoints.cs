/*
 * Maps the HTTP endpoints under /small-assets for listing, reading, creating, updating, disposing
 * and deleting small asset records through AppDbContext. Create and update both run Validate
 * before Apply, which copies trimmed input onto the entity and sets its status from whether a
 * disposal date was given. Listing requires a company context and returns one page plus the total
 * match count. Create stamps the current company id and generates a K-prefixed inventory number
 * when none is supplied, and both create and update reject an inventory number already held by
 * another record.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

// Evidencia krátkodobého majetku (nehmotný / hmotný).
public record SmallAssetInput(
    string InventoryNumber, string Name, DateOnly AcquisitionDate,
    decimal Price, decimal Quantity, string? Location, string? ResponsiblePerson,
    string? Note, string? SerialNumber = null, bool IsIntangible = false,
    string? AcquisitionDocument = null, DateOnly? DisposalDate = null,
    string? DisposalReason = null);

public record SmallAssetDispose(DateOnly Date, string? Reason);

public static class SmallAssetEndpoints
{
    public static void MapSmallAssets(this RouteGroupBuilder g)
    {
        var a = g.MapGroup("/small-assets");

        a.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = db.SmallAssets.AsQueryable();
            // A missing or unparsable status value leaves the query unfiltered. Parsing ignores
            // case, so "disposed" matches SmallAssetStatus.Disposed.
            if (Enum.TryParse<SmallAssetStatus>(req.Query["status"], ignoreCase: true, out var st))
                query = query.Where(x => x.Status == st);
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var s = q.Search.Trim();
                query = query.Where(x => x.Name.Contains(s) || x.InventoryNumber.Contains(s)
                    || (x.Location != null && x.Location.Contains(s))
                    || (x.SerialNumber != null && x.SerialNumber.Contains(s)));
            }
            // The count is taken before Skip/Take, so the total covers every matching row, not
            // just the returned page.
            var total = await query.CountAsync();
            var items = await query.OrderBy(x => x.InventoryNumber).Skip(q.Skip).Take(q.Take).ToListAsync();
            return Results.Ok(new Paged<SmallAsset>(items, total, q.Page, q.Take));
        });

        a.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.SmallAssets.FindAsync(id) ?? throw ApiException.NotFound("Krátkodobý majetok");
            return Results.Ok(x);
        });

        a.MapPost("", async (SmallAssetInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            Validate(input);
            var x = new SmallAsset { CompanyId = companyId };
            Apply(x, input);
            if (string.IsNullOrWhiteSpace(x.InventoryNumber))
            {
                var used = await db.SmallAssets.Select(y => y.InventoryNumber).ToListAsync();
                // Strips leading K characters and parses the rest. Values that are not integers
                // count as 0. For example, K0007 and K0012 give max 12, so the new number is
                // K0013. An empty table gives K0001, and numbers past 9999 simply grow longer than
                // four digits.
                var max = used.Select(n => int.TryParse(n.TrimStart('K'), out var v) ? v : 0).DefaultIfEmpty(0).Max();
                x.InventoryNumber = "K" + (max + 1).ToString("0000");
            }
            // This check covers both supplied and generated numbers, so a duplicate yields a
            // conflict instead of a second record.
            if (await db.SmallAssets.AnyAsync(a => a.InventoryNumber == x.InventoryNumber))
                throw ApiException.Conflict($"Inventárne číslo {x.InventoryNumber} už existuje.");
            db.SmallAssets.Add(x);
            await db.SaveChangesAsync();
            return Results.Created($"/api/small-assets/{x.Id}", x);
        });

        a.MapPut("/{id:guid}", async (Guid id, SmallAssetInput input, AppDbContext db) =>
        {
            Validate(input);
            var x = await db.SmallAssets.FindAsync(id) ?? throw ApiException.NotFound("Krátkodobý majetok");
            // The record's own id is excluded, so resubmitting its current number is not a
            // conflict.
            if (!string.IsNullOrWhiteSpace(input.InventoryNumber)
                && await db.SmallAssets.AnyAsync(a => a.InventoryNumber == input.InventoryNumber && a.Id != id))
                throw ApiException.Conflict("Inventárne číslo už existuje.");
            // Apply writes "" when the input number is blank, so the previous number is saved
            // first and restored afterwards. This means an update can never clear the inventory
            // number.
            var keep = x.InventoryNumber;
            Apply(x, input);
            if (string.IsNullOrWhiteSpace(x.InventoryNumber)) x.InventoryNumber = keep;
            await db.SaveChangesAsync();
            return Results.Ok(x);
        });

        a.MapPost("/{id:guid}/dispose", async (Guid id, SmallAssetDispose input, AppDbContext db) =>
        {
            var x = await db.SmallAssets.FindAsync(id) ?? throw ApiException.NotFound("Krátkodobý majetok");
            x.Status = SmallAssetStatus.Disposed;
            x.DisposalDate = input.Date;
            // A blank reason falls back to the same default text that Apply uses.
            x.DisposalReason = string.IsNullOrWhiteSpace(input.Reason) ? "Vyradenie" : input.Reason.Trim();
            await db.SaveChangesAsync();
            return Results.Ok(x);
        });

        a.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await db.SmallAssets.FindAsync(id) ?? throw ApiException.NotFound("Krátkodobý majetok");
            db.SmallAssets.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });
    }

    /// <summary>
    /// Collects every failing field before throwing once, so the caller sees all problems together.
    /// It must run before Apply, which calls Trim on Name.
    /// </summary>
    static void Validate(SmallAssetInput i)
    {
        var e = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Name)) e["name"] = new[] { "Názov je povinný." };
        if (i.Price < 0) e["price"] = new[] { "Cena nesmie byť záporná." };
        if (i.Quantity <= 0) e["quantity"] = new[] { "Množstvo musí byť kladné." };
        // A disposal date equal to the acquisition date is allowed. Only an earlier date fails.
        if (i.DisposalDate is { } d && d < i.AcquisitionDate) e["disposalDate"] = new[] { "Dátum vyradenia nemôže byť pred obstaraním." };
        if (e.Count > 0) throw ApiException.Validation(e);
    }

    /// <summary>
    /// Whitespace-only strings are stored as null rather than as empty text.
    /// </summary>
    static string? Trim(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Overwrites every editable field from the input. A disposal date marks the asset Disposed,
    /// with a default reason if none is given. Without one, the asset becomes InUse and its
    /// disposal fields are cleared, so a PUT that omits the date reactivates a disposed asset.
    /// </summary>
    static void Apply(SmallAsset x, SmallAssetInput i)
    {
        x.InventoryNumber = i.InventoryNumber?.Trim() ?? "";
        x.Name = i.Name.Trim();
        x.AcquisitionDate = i.AcquisitionDate;
        x.Price = Money.R2(i.Price);
        x.Quantity = i.Quantity;
        x.Location = Trim(i.Location);
        x.ResponsiblePerson = Trim(i.ResponsiblePerson);
        x.Note = Trim(i.Note);
        x.SerialNumber = Trim(i.SerialNumber);
        x.IsIntangible = i.IsIntangible;
        x.AcquisitionDocument = Trim(i.AcquisitionDocument);
        if (i.DisposalDate is { } dd)
        {
            x.Status = SmallAssetStatus.Disposed;
            x.DisposalDate = dd;
            x.DisposalReason = Trim(i.DisposalReason) ?? "Vyradenie";
        }
        else
        {
            x.Status = SmallAssetStatus.InUse;
            x.DisposalDate = null;
            x.DisposalReason = null;
        }
    }
}
