/*
 * Exposes HTTP endpoints under /szcp-templates to list, read, create, replace and delete templates
 * whose ordered rows split an amount by percent, fixed amount or remainder, plus a /split endpoint
 * that computes such a split without saving anything. Create and update run Validate, then a
 * code-uniqueness check, then Apply, which normalizes the header fields and rebuilds the row list.
 * Reads go through Load, which fetches a template together with its rows, and ToDto, which
 * resolves each row's dimension ids to codes through SzcpCodes loaded once per request. Split is
 * public and is also what the /split endpoint calls.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Predkontácie (šablóny rozpisu) OOÚ / MSP / SZČP. V rámci firmy.
/// </summary>
public static class SzcpTemplateEndpoints
{
    public static void MapSzcpTemplates(this RouteGroupBuilder g)
    {
        var r = g.MapGroup("/szcp-templates");

        r.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Only the literal values "true" or "1" include inactive templates; any other value,
            // or a missing parameter, lists active ones only.
            var includeInactive = req.Query["inactive"].FirstOrDefault() is "true" or "1";
            var q = db.SzcpTemplates.Include(x => x.Items).AsQueryable();
            if (!includeInactive)
            {
                q = q.Where(x => x.IsActive);
            }

            // Codes are loaded once and shared by every ToDto call instead of being looked up per
            // row.
            var codes = await SzcpCodes.LoadAsync(db);
            var list = await q.OrderBy(x => x.Code).ToListAsync();
            return Results.Ok(list.Select(x => ToDto(x, codes)).ToList());
        });

        r.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            var codes = await SzcpCodes.LoadAsync(db);
            return Results.Ok(ToDto(x, codes));
        });

        r.MapPost("", async (SzcpTemplateInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            Validate(input);

            // The comparison uses the same trimmed, upper-cased form that Apply stores, so "ab "
            // and "AB" count as the same code.
            var exists = await db.SzcpTemplates.AnyAsync(x => x.Code == input.Code.Trim().ToUpperInvariant());
            if (exists)
            {
                throw ApiException.Conflict($"Predkontácia {input.Code.Trim()} už existuje.");
            }

            var x = new SzcpTemplate { CompanyId = companyId };
            Apply(db, x, input);
            db.SzcpTemplates.Add(x);
            await db.SaveChangesAsync();

            var codes = await SzcpCodes.LoadAsync(db);
            return Results.Created($"/api/szcp-templates/{x.Id}", ToDto(x, codes));
        });

        r.MapPut("/{id:guid}", async (Guid id, SzcpTemplateInput input, AppDbContext db) =>
        {
            Validate(input);
            var x = await Load(db, id);

            // The template's own id is excluded, so saving it again with an unchanged code is not
            // a conflict.
            var exists = await db.SzcpTemplates.AnyAsync(o => o.Code == input.Code.Trim().ToUpperInvariant() && o.Id != id);
            if (exists)
            {
                throw ApiException.Conflict($"Predkontácia {input.Code.Trim()} už existuje.");
            }

            // The old rows are marked for deletion and the loaded collection is emptied, so Apply
            // rebuilds the list with sequence numbers starting again at 1.
            db.SzcpTemplateItems.RemoveRange(x.Items);
            x.Items.Clear();
            Apply(db, x, input);
            await db.SaveChangesAsync();

            var codes = await SzcpCodes.LoadAsync(db);
            return Results.Ok(ToDto(x, codes));
        });

        r.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            db.SzcpTemplates.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        // Rozdelenie čiastky podľa predkontácie. Žiadny záznam sa neukladá.
        r.MapPost("/split", async (SzcpSplitRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            List<SzcpTemplateItem> items;
            // A stored template takes precedence, and inline rows are used only when no TemplateId
            // is given.
            if (req.TemplateId is { } tid)
            {
                var t = await Load(db, tid);
                items = t.Items.OrderBy(i => i.SequenceNo).ToList();
            }
            else if (req.Items is { Count: > 0 })
            {
                // Inline rows are numbered by their position starting at 1 and keep Value exactly
                // as sent; they are checked only by Split, not by Validate.
                items = req.Items.Select((i, n) => new SzcpTemplateItem
                {
                    SequenceNo = n + 1,
                    Type = i.Type,
                    Value = i.Value,
                    CostCenterId = i.CostCenterId,
                    ProjectId = i.ProjectId,
                    ActivityId = i.ActivityId,
                    EmployeeId = i.EmployeeId,
                }).ToList();
            }
            else
            {
                throw ApiException.BadRequest("Zadajte predkontáciu alebo riadky rozpisu.");
            }

            return Results.Ok(Split(req.Amount, items));
        });
    }

    /// <summary>Rozpíše čiastku <paramref name="amount"/> podľa predkontácie.</summary>
    public static List<SzcpSplitPart> Split(decimal amount, IReadOnlyList<SzcpTemplateItem> items)
    {
        if (items.Count == 0)
        {
            throw ApiException.BadRequest("Predkontácia nemá žiadne riadky.");
        }

        // Split repeats the single-Remainder rule because inline rows from /split never reach
        // Validate.
        if (items.Count(i => i.Type == SzcpSplitType.Remainder) > 1)
        {
            throw ApiException.BadRequest("Predkontácia môže mať iba jeden riadok typu Zostatok.");
        }

        // Znamienko odvodzujeme od rozpisanej čiastky: pri dobropise (čiastka<0) sú aj
        // riadkové sumy záporné, aby súčet opäť sedel na rozpisanú čiastku.
        var sign = amount < 0m ? -1 : 1;

        var parts = new List<SzcpSplitPart>();
        var remainderIndex = -1;
        foreach (var item in items)
        {
            // Percent rows take a share of the signed amount and so already carry its sign, Amount
            // rows apply the amount's sign to the absolute stored value, and Remainder rows start
            // at zero. For example, amount -50 with rows Amount 20 and Remainder gives -20 and 0
            // at this stage.
            var raw = item.Type switch
            {
                SzcpSplitType.Percent => Money.R2(amount * item.Value / 100m),
                SzcpSplitType.Amount => Money.R2(Math.Abs(item.Value)) * sign,
                _ => 0m,
            };

            if (item.Type == SzcpSplitType.Remainder)
            {
                remainderIndex = parts.Count;
            }

            parts.Add(new SzcpSplitPart(raw, item.Type, item.CostCenterId, item.ProjectId, item.ActivityId, item.EmployeeId));
        }

        // Zaokrúhľovací rozdiel ide na riadok Zostatok — ak je, inak na posledný riadok.
        var diff = Money.R2(amount - parts.Sum(p => p.Amount));
        // Without a Remainder row, the last row in sequence absorbs the difference. In the
        // example, the difference of -30 lands on the Remainder row, giving -20 and -30, which sum
        // to -50.
        var target = remainderIndex >= 0 ? remainderIndex : parts.Count - 1;
        parts[target] = parts[target] with { Amount = Money.R2(parts[target].Amount + diff) };

        // A non-zero row with the opposite sign means the fixed rows exceeded the amount. For
        // amount 100 with rows Amount 80, Amount 50 and Remainder, the remainder becomes -30 and
        // the request is rejected. An amount of zero uses sign 1, so any negative row fails.
        if (parts.Any(p => Math.Sign(p.Amount) == -sign && p.Amount != 0m))
        {
            throw ApiException.BadRequest("Riadky predkontácie presahujú rozúčtovanú sumu.");
        }

        return parts;
    }

    private static void Validate(SzcpTemplateInput input)
    {
        if (string.IsNullOrWhiteSpace(input.Code))
        {
            throw ApiException.BadRequest("Kód predkontácie je povinný.");
        }

        if (string.IsNullOrWhiteSpace(input.Name))
        {
            throw ApiException.BadRequest("Názov predkontácie je povinný.");
        }

        if (input.Items == null || input.Items.Count == 0)
        {
            throw ApiException.BadRequest("Predkontácia musí mať aspoň jeden riadok.");
        }

        if (input.Items.Count(i => i.Type == SzcpSplitType.Remainder) > 1)
        {
            throw ApiException.BadRequest("Iba jeden riadok môže byť typu Zostatok.");
        }

        // The tolerance lets percentage sums exceed 100 by at most 0.0001.
        if (input.Items.Where(i => i.Type == SzcpSplitType.Percent).Sum(i => i.Value) > 100.0001m)
        {
            throw ApiException.BadRequest("Súčet percent presahuje 100 %.");
        }

        // Remainder rows may carry any value here because Apply stores their value as zero.
        if (input.Items.Any(i => i.Type != SzcpSplitType.Remainder && i.Value <= 0m))
        {
            throw ApiException.BadRequest("Percento alebo suma riadku musí byť kladné číslo.");
        }

        // Each row needs at least one of cost centre, project, activity or employee.
        if (input.Items.Any(i => i.CostCenterId == null && i.ProjectId == null && i.ActivityId == null && i.EmployeeId == null))
        {
            throw ApiException.BadRequest("Každý riadok predkontácie musí mať stredisko, zákazku, činnosť alebo pracovníka.");
        }
    }

    private static void Apply(AppDbContext db, SzcpTemplate x, SzcpTemplateInput input)
    {
        // The code is stored trimmed and upper-cased, matching the uniqueness checks in POST and
        // PUT. A blank note is stored as null.
        x.Code = input.Code.Trim().ToUpperInvariant();
        x.Name = input.Name.Trim();
        x.Note = string.IsNullOrWhiteSpace(input.Note) ? null : input.Note.Trim();
        x.IsActive = input.IsActive;

        var seq = 1;
        foreach (var i in input.Items)
        {
            var item = new SzcpTemplateItem
            {
                SzcpTemplateId = x.Id,
                SequenceNo = seq++,
                Type = i.Type,
                Value = i.Type == SzcpSplitType.Remainder ? 0m : i.Value,
                CostCenterId = i.CostCenterId,
                ProjectId = i.ProjectId,
                ActivityId = i.ActivityId,
                EmployeeId = i.EmployeeId,
            };
            // Each row is added both to the template's collection, which ToDto reads, and to the
            // DbSet.
            x.Items.Add(item);
            db.SzcpTemplateItems.Add(item);
        }
    }

    /// <summary>
    /// Throws NotFound when no template matches, so callers always receive a template with its rows
    /// loaded.
    /// </summary>
    private static async Task<SzcpTemplate> Load(AppDbContext db, Guid id) =>
        await db.SzcpTemplates.Include(x => x.Items).FirstOrDefaultAsync(x => x.Id == id)
        ?? throw ApiException.NotFound("Predkontácia SZČP");

    /// <summary>
    /// Rows are returned ordered by SequenceNo, with the resolved codes alongside the raw ids.
    /// </summary>
    public static SzcpTemplateDto ToDto(SzcpTemplate x, SzcpCodes codes) => new(
        x.Id, x.Code, x.Name, x.Note, x.IsActive,
        x.Items.OrderBy(i => i.SequenceNo).Select(i => new SzcpTemplateItemDto(
            i.Id, i.SequenceNo, i.Type, i.Value,
            i.CostCenterId, i.ProjectId, i.ActivityId, i.EmployeeId,
            codes.CostCenter(i.CostCenterId), codes.Project(i.ProjectId), codes.Activity(i.ActivityId), codes.Employee(i.EmployeeId))).ToList());
}
