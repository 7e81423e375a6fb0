/*
 * Serves the fixed-asset API under /assets. It covers listing and detail, PDF protocols, create
 * and update, manual plan edits and delete. It also handles yearly depreciation posting, disposal
 * with a read-only preview, value-changing movements and a yearly summary. Each write handler
 * loads the card with its plan and movements through Load, checks asset closings and open periods,
 * and builds debit/credit journal lines. It then makes sure their accounts exist, posts one entry
 * through DocumentService and stores the entry id on the plan row or movement before a single
 * SaveChangesAsync. Plan rows that are posted or carry a posted amount are kept, while the rest
 * are rebuilt from the current acquisition price.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Features.Assets;
using Briremex.Api.Features.Documents;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Route mapping plus the plan, movement and disposal helpers it shares; the public helpers carry
/// no state and work only on the asset and context they are given.
/// </summary>
public static class AssetEndpoints
{
    /// <summary>SZČP (stredisko/zákazka) majetku sa prenesie na riadky účtovného zápisu.</summary>
    public static List<JournalLine> WithSzcp(List<JournalLine> lines, Asset x)
    {
        // Changes the lines in place and returns the same list, so it can wrap the list inline in
        // CreateEntryAsync. A cost center or project already on a line is overwritten, with null
        // if the asset has none.
        foreach (var l in lines) { l.CostCenterId = x.CostCenterId; l.ProjectId = x.ProjectId; }
        return lines;
    }

    private static async Task ValidateSzcpAsync(AppDbContext db, AssetInput i)
    {
        // With neither id set there is nothing to check, so no database call is made.
        if (i.CostCenterId == null && i.ProjectId == null) return;
        // A non-null result is used as the message and reported under the "szcp" key as a
        // validation error; the last two tuple slots are passed as null.
        var bad = await Szcp.ValidateIdsAsync(db, [(i.CostCenterId, i.ProjectId, null, null)]);
        if (bad != null) throw ApiException.Validation(new() { ["szcp"] = [bad] });
    }
    // Skupiny § 26 zákona o dani z príjmov – počet rokov daňových odpisov.
    public static int YearsForGroup(int group) => group switch
    {
        0 => 2, 1 => 4, 2 => 6, 3 => 8, 4 => 12, 5 => 20, 6 => 40, _ => 0
    };

    /// <summary>
    /// Any value not listed falls back to the enum member name.
    /// </summary>
    public static string MovementText(AssetMovementType t) => t switch
    {
        AssetMovementType.Acquisition => "Obstaranie – Kúpa",
        AssetMovementType.Commissioning => "Zaradenie – normálne",
        AssetMovementType.TechnicalImprovement => "Technické zhodnotenie – zvýšenie ceny",
        AssetMovementType.Revaluation => "Precenenie – zvýšenie ceny",
        AssetMovementType.PartialDisposal => "Čiastočné vyradenie – zníženie ceny",
        AssetMovementType.Disposal => "Vyradenie",
        _ => t.ToString()
    };

    public static void MapAssets(this RouteGroupBuilder g)
    {
        // Every route below is relative to this nested group, so paths like "/{id:guid}" resolve
        // to /assets/{id}.
        var grp = g.MapGroup("/assets");

        grp.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            // Called for its company check only; the returned id is not used by this handler.
            cc.RequireCompany();
            var q = ListQuery.From(req);
            // The plan is included even for the list because ToDto sums posted plan rows for the
            // depreciated and residual values.
            IQueryable<Asset> query = db.Assets.Include(x => x.Plan);
            // Parsed case-insensitively; a missing or unknown status leaves the status filter off.
            if (Enum.TryParse<AssetStatus>(req.Query["status"], true, out var st))
                query = query.Where(x => x.Status == st);
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var s = q.Search.Trim();
                // Matches the trimmed search text in the name, the inventory number or a non-null
                // serial number.
                query = query.Where(x => x.Name.Contains(s) || x.InventoryNumber.Contains(s)
                    || (x.SerialNumber != null && x.SerialNumber.Contains(s)));
            }
            // Counted before paging, so the total reflects the whole filtered set rather than one
            // page.
            var total = await query.CountAsync();
            // Ordering by inventory number keeps Skip/Take pages stable between requests.
            var rows = await query.OrderBy(x => x.InventoryNumber).Skip(q.Skip).Take(q.Take).ToListAsync();
            return Results.Ok(new Paged<AssetDto>(rows.Select(x => ToDto(x, false)).ToList(), total, q.Page, q.Take));
        });

        grp.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // Reading a card that has no movements backfills the generated ones and saves them; a
            // card that already has movements causes no write.
            if (EnsureBaseMovements(x)) await db.SaveChangesAsync();
            return ToDto(x, true);
        });

        // Protokol o zaradení do užívania
        grp.MapGet("/{id:guid}/protocol/commissioning.pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var x = await Load(db, id);
            // The company record, needed for the protocol header data, comes from the current
            // company context; a missing company yields NotFound.
            var c = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
            return Results.File(Assets.AssetProtocolPdf.RenderCommissioning(x, c),
                "application/pdf", $"zaradenie-{x.InventoryNumber}.pdf");
        });

        // Protokol o vyradení majetku
        grp.MapGet("/{id:guid}/protocol/disposal.pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var x = await Load(db, id);
            // The disposal protocol needs a completed disposal, so any other status is refused
            // with Conflict.
            if (x.Status != AssetStatus.Disposed)
                throw ApiException.Conflict("Majetok nie je vyradený – protokol o vyradení sa tlačí až po vyradení.");
            var company = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
            // Takes the latest disposal movement by date; it may be null, in which case no entry
            // is loaded and null is passed to the renderer.
            var disposal = x.Movements.Where(m => m.Type == AssetMovementType.Disposal).OrderByDescending(m => m.Date).FirstOrDefault();
            JournalEntry? entry = null;
            // The journal entry, with its lines, is loaded only when the disposal movement is
            // linked to one.
            if (disposal?.JournalEntryId is { } eid)
                entry = await db.JournalEntries.Include(e => e.Lines).FirstOrDefaultAsync(e => e.Id == eid);
            return Results.File(Assets.AssetProtocolPdf.RenderDisposal(x, company, disposal, entry),
                "application/pdf", $"vyradenie-{x.InventoryNumber}.pdf");
        });

        grp.MapPost("", async (AssetInput input, AppDbContext db, ICompanyContext cc, DocumentService docs) =>
        {
            var companyId = cc.RequireCompany();
            // Validation runs before any change to the new entity, so an invalid request leaves
            // nothing tracked.
            Validate(input);
            await ValidateSzcpAsync(db, input);
            var x = new Asset { CompanyId = companyId };
            Apply(x, input);
            // A blank inventory number is replaced by the next numeric one from
            // NextInventoryNumber.
            if (string.IsNullOrWhiteSpace(x.InventoryNumber))
                x.InventoryNumber = await NextInventoryNumber(db);
            // The uniqueness check runs after generation, so generated numbers are checked as
            // well.
            if (await db.Assets.AnyAsync(o => o.InventoryNumber == x.InventoryNumber))
                throw ApiException.Conflict($"Inventárne číslo {x.InventoryNumber} už existuje.");
            // The plan is built on the in-memory asset before it is added, so the price and dates
            // from Apply drive it.
            Briremex.Api.Features.Assets.DepreciationPlans.Rebuild(x);
            // On a new card this always adds acquisition and commissioning movements, which the
            // First call below relies on.
            EnsureBaseMovements(x);
            // Checked against asset closings for the in-service date before the asset is added to
            // the context.
            await AssetClosings.EnsureOpenAsync(db, x.InServiceDate);

            db.Assets.Add(x);
            // Zaradenie sa zaúčtuje len pri majetku bez prevzatých oprávok.
            if (x.OpeningDepreciationYear == null)
            {
                // The accounting period must be open only when a commissioning entry is actually
                // posted.
                await docs.EnsureOpenPeriodAsync(x.InServiceDate);
                var acquisitionAccount = AcquisitionAccount(x);
                var note = $"Zaradenie {x.InventoryNumber} {x.Name}";
                // Debits the asset account and credits the acquisition account by the full price;
                // for a price of 1500 both lines carry 1500.
                var lines = new List<JournalLine>
                {
                    DocumentService.Line(x.AssetAccount, x.AcquisitionPrice, 0, null, note),
                    DocumentService.Line(acquisitionAccount, 0, x.AcquisitionPrice, null, note)
                };
                // Missing account numbers are added to the context before the entry is created, so
                // the entry's lines point to existing accounts once saved.
                await EnsureAccounts(db, companyId, lines);
                var entry = await docs.CreateEntryAsync(x.InServiceDate, $"Zaradenie majetku {x.InventoryNumber}", WithSzcp(lines, x), null, x.Name, true);
                // Links the commissioning entry to the generated commissioning movement so later
                // deletes can find and remove it.
                x.Movements.First(m => m.Type == AssetMovementType.Commissioning).JournalEntryId = entry.Id;
            }
            // One save persists the asset, its plan, its movements and any accounts added above.
            await db.SaveChangesAsync();
            return Results.Created($"/api/assets/{x.Id}", ToDto(x, true));
        });

        grp.MapPut("/{id:guid}", async (Guid id, AssetInput input, AppDbContext db) =>
        {
            return Results.Ok(await UpdateAsync(db, id, input));
        });

        // Ručná úprava odpisového plánu
        grp.MapPut("/{id:guid}/plan", async (Guid id, PlanInput input, AppDbContext db) =>
        {
            // ApplyManualAsync receives the loaded card and returns it; the response is built from
            // the returned asset.
            var x = await Assets.DepreciationPlans.ApplyManualAsync(db, await Load(db, id), input);
            return Results.Ok(ToDto(x, true));
        });

        grp.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // Deletion is refused through the closing check for the in-service date before
            // anything is removed.
            await AssetClosings.EnsureOpenAsync(db, x.InServiceDate);
            // Any plan row linked to a journal entry blocks deletion; such cards must be disposed
            // instead.
            if (x.Plan.Any(p => p.JournalEntryId != null))
                throw ApiException.Conflict("Majetok so zaúčtovanými odpismi nemožno zmazať, vyraďte ho.");
            // The ids are collected first and made distinct so each entry is loaded and removed
            // once, even if several movements share it.
            foreach (var jid in x.Movements.Where(m => m.JournalEntryId != null).Select(m => m.JournalEntryId!.Value).Distinct().ToList())
            {
                var je = await db.JournalEntries.Include(e => e.Lines).FirstOrDefaultAsync(e => e.Id == jid);
                // A movement pointing to an entry that no longer exists is skipped.
                if (je == null) continue;
                // A locked entry aborts the whole request before SaveChangesAsync, so removals
                // tracked so far are not saved.
                if (je.IsLocked) throw ApiException.Conflict("Zápis pohybu je v uzavretom období.");
                db.JournalEntries.Remove(je);
            }
            db.Assets.Remove(x);
            await db.SaveChangesAsync();
            return Results.NoContent();
        });

        grp.MapPost("/{id:guid}/depreciate", async (Guid id, DepreciateInput input, AppDbContext db, DocumentService docs) =>
        {
            var x = await Load(db, id);
            // Disposed cards take no further depreciation.
            if (x.Status == AssetStatus.Disposed) throw ApiException.Conflict("Majetok je vyradený.");
            // The requested year must exist in the plan; otherwise the request fails with
            // BadRequest.
            var row = x.Plan.FirstOrDefault(p => p.Year == input.Year)
                      ?? throw ApiException.BadRequest($"Rok {input.Year} nie je v odpisovom pláne.");
            // Posting a year that is already posted is a no-op that returns the current card.
            if (row.Posted) return Results.Ok(ToDto(x, true));

            // Odpisy treba účtovať postupne za sebou
            if (x.Plan.Any(p => p.Year < input.Year && !p.Posted))
                throw ApiException.BadRequest("Najprv zaúčtujte odpisy predchádzajúcich rokov.");

            // Depreciation for a year is dated to its last day, and that date is checked against
            // closings and the open period.
            var date = new DateOnly(input.Year, 12, 31);
            await AssetClosings.EnsureOpenAsync(db, date);
            // Only the part not yet posted is booked: an accounting amount of 300 with 120 already
            // posted gives an entry of 180.
            var remaining = Money.R2(row.AccountingAmount - row.PostedAmount);
            // When nothing is left, the row is marked posted without creating a journal entry.
            if (remaining <= 0)
            {
                row.Posted = true;
                row.PostedAmount = row.AccountingAmount;
                await db.SaveChangesAsync();
                return Results.Ok(ToDto(x, true));
            }

            await docs.EnsureOpenPeriodAsync(date);
            var note = $"Odpis {x.InventoryNumber} {x.Name}";
            // Debits the expense account and credits the depreciation account with the remaining
            // amount.
            var lines = new List<JournalLine>
            {
                DocumentService.Line(x.ExpenseAccount, remaining, 0, null, note),
                DocumentService.Line(x.DepreciationAccount, 0, remaining, null, note)
            };
            await EnsureAccounts(db, x.CompanyId, lines);
            var entry = await docs.CreateEntryAsync(date, $"Odpis {input.Year} {x.InventoryNumber}", WithSzcp(lines, x), null, x.Name, true);
            // After posting, PostedAmount equals AccountingAmount, which RebuildRemainingPlan and
            // DisposeAsync treat as a kept row.
            row.Posted = true;
            row.PostedAmount = row.AccountingAmount;
            row.JournalEntryId = entry.Id;
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x, true));
        });

        grp.MapPost("/{id:guid}/dispose", async (Guid id, DisposeInput input, AppDbContext db, DocumentService docs) =>
        {
            var x = await Load(db, id);
            // The closing check uses the disposal date, not the in-service date.
            await AssetClosings.EnsureOpenAsync(db, input.Date);
            // ReasonOf prefers the reason code and otherwise tries to read a reason from the free
            // text; the raw text is also passed on for the movement description.
            await DisposeAsync(db, docs, x, input.Date, ReasonOf(input.ReasonCode, input.Reason), input.Reason,
                input.Proceeds, input.DocumentNumber);
            // DisposeAsync only changes tracked state, so this save persists the entry link, plan
            // changes, status and disposal movement together.
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x, true));
        });

        grp.MapGet("/{id:guid}/disposal-preview", async (Guid id, HttpRequest req, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // The date is parsed with the invariant culture, for example "2024-06-30"; a missing
            // or unparseable date defaults to today.
            var date = DateOnly.TryParse(req.Query["date"], System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : DateOnly.FromDateTime(DateTime.Today);
            // An empty reason defaults to Liquidation, while a non-empty one goes through
            // ParseReason.
            var reason = string.IsNullOrWhiteSpace(req.Query["reason"].FirstOrDefault())
                ? DisposalReason.Liquidation
                : AssetDisposal.ParseReason(req.Query["reason"].FirstOrDefault());
            // Proceeds are optional and read with invariant number rules, so "1234.50" parses and
            // an invalid value becomes null.
            var proceeds = decimal.TryParse(req.Query["proceeds"], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var p)
                ? (decimal?)p : null;
            // When no fiscal year covers the date, both bounds passed to Compute are null.
            var fy = await FiscalYears.ForDateAsync(db, x.CompanyId, date);
            // Runs the same computation as DisposeAsync but posts and saves nothing.
            return Results.Ok(PreviewDto(AssetDisposal.Compute(x, date, reason, proceeds, fy?.From, fy?.To)));
        });

        // Pohyb po obstaraní a zaradení (+ účtovné zaúčtovanie)
        grp.MapPost("/{id:guid}/movements", async (Guid id, AssetMovementInput input, AppDbContext db, DocumentService docs) =>
        {
            var x = await Load(db, id);
            // Backfilling first ensures generated movements exist before any new movement is added
            // or ordered.
            EnsureBaseMovements(x);
            // Acquisition and commissioning are only created by the server, so clients cannot add
            // them here.
            if (input.Type is AssetMovementType.Acquisition or AssetMovementType.Commissioning)
                throw ApiException.BadRequest("Obstaranie a zaradenie vytvára server pri založení karty.");
            if (x.Status == AssetStatus.Disposed) throw ApiException.Conflict("Majetok je vyradený.");
            // Movements dated before commissioning are rejected before the closing and period
            // checks.
            if (input.Date < x.InServiceDate)
                throw ApiException.BadRequest("Dátum pohybu nemôže byť pred zaradením majetku.");
            await AssetClosings.EnsureOpenAsync(db, input.Date);
            // A blank text falls back to the standard label for the movement type; otherwise the
            // trimmed text is used.
            string text = string.IsNullOrWhiteSpace(input.Text) ? MovementText(input.Type) : input.Text.Trim();
            string? docNo = string.IsNullOrWhiteSpace(input.DocumentNumber) ? null : input.DocumentNumber.Trim();
            // The amount is rounded once here and that rounded value is used for the price change,
            // the lines and the movement.
            decimal amount = Money.R2(input.Amount);

            // The period check runs before the type split, so it also guards the disposal branch.
            await docs.EnsureOpenPeriodAsync(input.Date);
            // A disposal movement takes the full disposal path with no proceeds and ignores the
            // amount, which is why the positive-amount check comes after this branch.
            if (input.Type == AssetMovementType.Disposal)
            {
                await DisposeAsync(db, docs, x, input.Date, ReasonOf(null, text), text, null, docNo);
                await db.SaveChangesAsync();
                return Results.Ok(ToDto(x, true));
            }
            // Every other movement type needs a positive amount.
            if (amount <= 0) throw ApiException.BadRequest("Suma pohybu musí byť kladná.");
            // TÚ/precenenie/čiastočné vyradenie sa zaúčtujú samostatným zápisom.
            if (x.Plan.Any(p => p.Posted && p.Year >= input.Date.Year))
                throw ApiException.Conflict("Za rok pohybu už sú zaúčtované odpisy – pohyb musí byť v roku bez zaúčtovaného odpisu.");

            // Each case below adjusts the acquisition price and adds one debit and one credit line
            // of the same amount.
            var lines = new List<JournalLine>();
            var note = text + " " + x.InventoryNumber;
            switch (input.Type)
            {
                // Technical improvement raises the price and is booked against the same
                // acquisition account chosen at commissioning.
                case AssetMovementType.TechnicalImprovement:
                    x.AcquisitionPrice = Money.R2(x.AcquisitionPrice + amount);
                    lines.Add(DocumentService.Line(x.AssetAccount, amount, 0, null, note));
                    lines.Add(DocumentService.Line(AcquisitionAccount(x), 0, amount, null, note));
                    break;
                // Revaluation raises the price like an improvement, but the credit goes to the
                // fixed account 414.000.
                case AssetMovementType.Revaluation:
                    x.AcquisitionPrice = Money.R2(x.AcquisitionPrice + amount);
                    lines.Add(DocumentService.Line(x.AssetAccount, amount, 0, null, note));
                    lines.Add(DocumentService.Line("414.000", 0, amount, null, note));
                    break;
                case AssetMovementType.PartialDisposal:
                    // Net book value is the price minus the posted accounting depreciation: price
                    // 1000 with 300 posted gives 700.
                    var netBook = x.AcquisitionPrice - x.Plan.Where(p => p.Posted).Sum(p => p.AccountingAmount);
                    // With that example, an amount of 1000 or more fails here and 800 fails the
                    // next check; the amount must stay below both limits.
                    if (amount >= x.AcquisitionPrice)
                        throw ApiException.BadRequest("Čiastočné vyradenie musí byť menšie ako obstarávacia cena – inak majetok vyraďte.");
                    if (amount > netBook)
                        throw ApiException.BadRequest($"Čiastočné vyradenie nemôže prevýšiť zostatkovú cenu {netBook:0.00}.");
                    // Debits the fixed account 541.000 and credits the asset account; the price is
                    // reduced only after the lines are built.
                    lines.Add(DocumentService.Line("541.000", amount, 0, null, note));
                    lines.Add(DocumentService.Line(x.AssetAccount, 0, amount, null, note));
                    x.AcquisitionPrice = Money.R2(x.AcquisitionPrice - amount);
                    break;
                // Disposal, acquisition and commissioning never reach this switch, so only
                // unexpected enum values end up here.
                default:
                    throw ApiException.BadRequest("Neznámy typ pohybu.");
            }
            await EnsureAccounts(db, x.CompanyId, lines);
            var entry = await docs.CreateEntryAsync(input.Date, $"{text} {x.InventoryNumber}", WithSzcp(lines, x), null, x.Name, true);
            // The new movement is linked to its entry so deleting the movement can also remove the
            // entry.
            var mv = new AssetMovement
            {
                AssetId = x.Id, Date = input.Date, Type = input.Type, Text = text,
                Amount = amount, DocumentNumber = docNo, JournalEntryId = entry.Id
            };
            x.Movements.Add(mv);
            // The price has changed, so every unposted plan row is rebuilt from the new price;
            // passing db lets removed and new rows be tracked.
            RebuildRemainingPlan(x, db);
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x, true));
        });

        // Zmazanie pohybu: iba posledný riadok, iba nie systémom generovaný,
        // iba ak ešte nebol zaúčtovaný žiadny odpis za rok pohybu alebo neskôr.
        grp.MapDelete("/{id:guid}/movements/{mid:guid}", async (Guid id, Guid mid, AppDbContext db) =>
        {
            var x = await Load(db, id);
            // The movement must belong to this asset; an id from another card gives NotFound.
            var m = x.Movements.FirstOrDefault(a => a.Id == mid) ?? throw ApiException.NotFound("Pohyb");
            await AssetClosings.EnsureOpenAsync(db, m.Date);
            // Generated movements cannot be deleted through this route.
            if (m.Generated) throw ApiException.Conflict("Pohyb vytvorený systémom nemožno zmazať.");
            // Only the last movement by date, then by creation time, can be deleted, so the price
            // effects are undone in reverse order.
            if (Ordered(x.Movements).Last().Id != m.Id)
                throw ApiException.Conflict("Zmazať možno iba posledný pohyb.");
            // The same rule as when adding: no depreciation may be posted for the movement's year
            // or later.
            if (x.Plan.Any(p => p.Posted && p.Year >= m.Date.Year))
                throw ApiException.Conflict("Odpisy za rok pohybu už sú zaúčtované.");
            // Reverses the price effect of the movement: improvement and revaluation are
            // subtracted and a partial disposal is added back; other types leave the price alone.
            switch (m.Type)
            {
                case AssetMovementType.TechnicalImprovement:
                case AssetMovementType.Revaluation:
                    x.AcquisitionPrice = Money.R2(x.AcquisitionPrice - m.Amount);
                    break;
                case AssetMovementType.PartialDisposal:
                    x.AcquisitionPrice = Money.R2(x.AcquisitionPrice + m.Amount);
                    break;
            }
            // The linked entry is removed with the movement unless it is locked, which aborts the
            // request before saving.
            if (m.JournalEntryId is { } jid)
            {
                var je = await db.JournalEntries.Include(e => e.Lines).FirstOrDefaultAsync(e => e.Id == jid);
                if (je != null)
                {
                    if (je.IsLocked) throw ApiException.Conflict("Zápis pohybu je v uzavretom období.");
                    db.JournalEntries.Remove(je);
                }
            }
            // The movement is removed from both the navigation collection and the set, so the
            // in-memory card and the database agree.
            x.Movements.Remove(m);
            db.AssetMovements.Remove(m);
            // The plan is rebuilt from the restored price, as in the add path.
            RebuildRemainingPlan(x, db);
            await db.SaveChangesAsync();
            return Results.Ok(ToDto(x, true));
        });

        grp.MapGet("/summary", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A missing or non-numeric year defaults to the current year.
            int year = int.TryParse(req.Query["year"], out var y) ? y : DateTime.Today.Year;
            // All cards with their plans are loaded first, and the year filter runs in memory. A
            // card is listed if it was in service by the year and not disposed before the year.
            var rows = (await db.Assets.Include(x => x.Plan).OrderBy(x => x.InventoryNumber).ToListAsync())
                .Where(x => x.InServiceDate.Year <= year && (x.DisposalDate == null || x.DisposalDate.Value.Year >= year))
                .Select(x =>
                {
                    var row = x.Plan.FirstOrDefault(p => p.Year == year);
                    // Sums planned accounting amounts up to and including the year, posted or not:
                    // rows 75, 300 and 300 give 675 in the third year.
                    var depreciatedTotal = x.Plan.Where(p => p.Year <= year).Sum(p => p.AccountingAmount);
                    return new
                    {
                        x.Id, x.InventoryNumber, x.Name, x.AcquisitionPrice,
                        depreciationThisYear = row?.AccountingAmount ?? 0,
                        depreciatedTotal,
                        residualValue = x.AcquisitionPrice - depreciatedTotal,
                        posted = row?.Posted ?? false,
                        status = x.Status.ToString()
                    };
                }).ToList();
            // Totals are summed over the returned rows only, so they follow the same year filter.
            return Results.Ok(new
            {
                year,
                rows,
                totals = new
                {
                    acquisition = rows.Sum(r => r.AcquisitionPrice),
                    depreciationThisYear = rows.Sum(r => r.depreciationThisYear),
                    depreciatedTotal = rows.Sum(r => r.depreciatedTotal),
                    residualValue = rows.Sum(r => r.residualValue)
                }
            });
        });
    }

    /// <summary>Odpisový plán: daňový (rovnomerne alebo zrýchlene) a účtovný (rovnomerne).
    /// Posledný rok dorovná zostatok, aby plán bol vyčerpaný.</summary>
    public static void RebuildPlan(Asset x)
    {
        // The tax term comes from the group; group 99 and any other unlisted group give 0 years.
        x.TaxYears = YearsForGroup(x.Group);
        // Zero accounting years means the accounting term follows the tax term.
        if (x.AccountingYears <= 0) x.AccountingYears = x.TaxYears;
        x.Plan.Clear();
        // With both terms zero the card is not depreciated and the plan stays empty.
        if (x.TaxYears == 0 && x.AccountingYears == 0) return; // neodpisovaný majetok

        decimal acquisitionPrice = x.AcquisitionPrice;
        int firstYear = x.InServiceDate.Year;
        // Months in service in the first year, counting the in-service month: an October start
        // gives 3.
        int monthsFirstYear = 12 - x.InServiceDate.Month + 1;     // pro rata temporis

        // Daňový plán
        var taxAmounts = new List<decimal>();
        if (x.TaxYears > 0)
        {
            if (x.Method == DepreciationMethod.Straight)
            {
                // Straight line with price 1200 over 4 years and an October start gives a full
                // year of 300 and a first year of 75. The rows are then 300, 300, 300 and a last
                // row of 225, five in total.
                decimal full = Money.R2(acquisitionPrice / x.TaxYears);
                decimal first = Money.R2(full * monthsFirstYear / 12);
                taxAmounts.Add(first);
                decimal rest = acquisitionPrice - first;
                // The loop can stop early once rest reaches zero, and any leftover becomes one
                // extra final row, so the plan can be one year longer than the term.
                for (int i = 1; i < x.TaxYears && rest > 0; i++)
                {
                    var a = Math.Min(full, rest);
                    taxAmounts.Add(a);
                    rest -= a;
                }
                if (rest > 0) taxAmounts.Add(rest);
            }
            else // zrýchlené odpisovanie
            {
                // The accelerated coefficient is the term plus one; for group 2 with 6 years it is
                // 7.
                int coefficient = x.TaxYears + 1;
                // The first year is the same pro-rata share as straight line.
                decimal first = Money.R2((acquisitionPrice / x.TaxYears) * monthsFirstYear / 12);
                taxAmounts.Add(first);
                decimal rest = acquisitionPrice - first;
                int used = 1;
                while (rest > 0.001m)
                {
                    // Each later year takes twice the remaining amount divided by the coefficient
                    // minus the years used: with coefficient 7 and rest 1000, the second year
                    // takes 2·1000/6.
                    decimal a = Money.R2((2 * rest) / (coefficient - used));
                    // When the divisor reaches 1, or the share exceeds the rest, the whole rest is
                    // taken and the loop ends.
                    if (a > rest || coefficient - used <= 1) a = rest;
                    taxAmounts.Add(a);
                    rest -= a;
                    used++;
                }
            }
        }

        // Účtovný plán
        var accountingAmounts = new List<decimal>();
        if (x.AccountingYears > 0)
        {
            // The accounting plan is always straight line, with the same pro-rata first year and
            // remainder row as the straight tax plan.
            decimal fullAcc = Money.R2(acquisitionPrice / x.AccountingYears);
            decimal firstAcc = Money.R2(fullAcc * monthsFirstYear / 12);
            accountingAmounts.Add(firstAcc);
            decimal restAcc = acquisitionPrice - firstAcc;
            for (int i = 1; i < x.AccountingYears && restAcc > 0; i++)
            {
                var a = Math.Min(fullAcc, restAcc);
                accountingAmounts.Add(a);
                restAcc -= a;
            }
            if (restAcc > 0) accountingAmounts.Add(restAcc);
        }

        // The two schedules can differ in length; a year missing from one side gets 0 for that
        // side.
        int years = Math.Max(taxAmounts.Count, accountingAmounts.Count);
        decimal residual = acquisitionPrice;
        for (int i = 0; i < years; i++)
        {
            decimal acc = i < accountingAmounts.Count ? accountingAmounts[i] : 0;
            // The residual follows only accounting amounts and is kept at zero or above.
            residual -= acc;
            x.Plan.Add(new DepreciationRow
            {
                AssetId = x.Id,
                Year = firstYear + i,
                TaxAmount = i < taxAmounts.Count ? taxAmounts[i] : 0,
                AccountingAmount = acc,
                ResidualAfter = Math.Max(0, residual)
            });
        }
    }

    /// <summary>Plán bez nezaúčtovaných riadkov (pohyby) – zaúčtované ostávajú,
    /// zvyšok sa prepočíta z (novej) obstarávacej ceny.</summary>
    public static void RebuildRemainingPlan(Asset x, AppDbContext? db = null)
    {
        // Rows that are posted or carry any posted amount are kept as they are.
        var posted = x.Plan.Where(p => p.Posted || p.PostedAmount > 0).OrderBy(p => p.Year).ToList();
        var remove = x.Plan.Where(p => !p.Posted && p.PostedAmount <= 0).ToList();
        // Removing the rows from the set as well as from the collection makes SaveChangesAsync
        // delete them when a context is given.
        if (db != null) db.DepreciationRows.RemoveRange(remove);
        foreach (var r in remove) x.Plan.Remove(r);
        // With nothing posted, the whole plan is rebuilt, and each new row is marked Added so the
        // save inserts it.
        if (posted.Count == 0)
        {
            Briremex.Api.Features.Assets.DepreciationPlans.Rebuild(x);
            if (db != null) foreach (var p in x.Plan) db.Entry(p).State = Microsoft.EntityFrameworkCore.EntityState.Added;
            return;
        }

        x.TaxYears = YearsForGroup(x.Group);
        if (x.AccountingYears <= 0) x.AccountingYears = x.TaxYears;
        decimal price = x.AcquisitionPrice;
        // New rows start the year after the latest kept row.
        int firstYear = posted.Max(p => p.Year) + 1;
        // The tax and accounting remainders are the price minus what the kept rows already cover,
        // never below zero.
        decimal restTax = Math.Max(0, price - posted.Sum(p => p.TaxAmount));
        decimal restAcc = Math.Max(0, price - posted.Sum(p => p.AccountingAmount));

        var taxAmounts = new List<decimal>();
        if (x.TaxYears > 0 && restTax > 0)
        {
            if (x.Method == DepreciationMethod.Straight)
            {
                // The yearly amount still uses the whole price over the term. With price 1000 over
                // 4 years and 400 already covered, the rows are 250, 250 and 100.
                decimal full = Money.R2(price / x.TaxYears);
                // A zero annual amount would never reduce rest, so in that case the whole
                // remainder is taken in one row.
                if (full <= 0) full = restTax;
                decimal rest = restTax;
                while (rest > 0)
                {
                    var a = Math.Min(full, rest);
                    taxAmounts.Add(a);
                    rest -= a;
                }
            }
            else
            {
                int coef = x.TaxYears + 1;
                decimal rest = restTax;
                // Unlike the full plan, the divisor starts at the coefficient itself, so the first
                // remaining year takes 2·rest divided by the term plus one.
                int used = 0;
                while (rest > 0.001m)
                {
                    decimal a = Money.R2((2 * rest) / (coef - used));
                    if (a > rest || coef - used <= 1) a = rest;
                    taxAmounts.Add(a);
                    rest -= a;
                    used++;
                }
            }
        }

        var accountingAmounts = new List<decimal>();
        if (x.AccountingYears > 0 && restAcc > 0)
        {
            decimal full = Money.R2(price / x.AccountingYears);
            if (full <= 0) full = restAcc;
            decimal rest = restAcc;
            while (rest > 0)
            {
                var a = Math.Min(full, rest);
                accountingAmounts.Add(a);
                rest -= a;
            }
        }

        int years = Math.Max(taxAmounts.Count, accountingAmounts.Count);
        // The residual here starts from the accounting remainder, but the pass below recomputes it
        // for every row anyway.
        decimal residual = restAcc;
        for (int i = 0; i < years; i++)
        {
            decimal acc = i < accountingAmounts.Count ? accountingAmounts[i] : 0;
            residual -= acc;
            var row = new DepreciationRow
            {
                AssetId = x.Id,
                Year = firstYear + i,
                TaxAmount = i < taxAmounts.Count ? taxAmounts[i] : 0,
                AccountingAmount = acc,
                ResidualAfter = Math.Max(0, residual)
            };
            x.Plan.Add(row);
            // Each new row is marked Added so the save inserts it next to the kept rows.
            if (db != null) db.Entry(row).State = Microsoft.EntityFrameworkCore.EntityState.Added;
        }

        // Recomputes residuals over kept and new rows from the current price, so kept rows reflect
        // a changed price too.
        decimal residualRun = price;
        foreach (var p in x.Plan.OrderBy(p => p.Year))
        {
            residualRun -= p.AccountingAmount;
            p.ResidualAfter = Math.Max(0, residualRun);
        }
    }

    /// <summary>Doplní systémové pohyby (obstaranie, zaradenie, príp. vyradenie) karte bez pohybov.</summary>
    public static bool EnsureBaseMovements(Asset x)
    {
        // Cards that already have any movement are left alone, and the result tells callers
        // whether there is something new to save.
        if (x.Movements.Count > 0) return false;
        decimal p = x.AcquisitionPrice;
        x.Movements.Add(new AssetMovement
        {
            AssetId = x.Id, Date = x.AcquisitionDate, Type = AssetMovementType.Acquisition,
            Text = MovementText(AssetMovementType.Acquisition), Amount = p, Generated = true,
            CreatedAt = x.CreatedAt
        });
        // The tick offsets keep acquisition, commissioning and disposal in that order when Ordered
        // compares movements with equal dates.
        x.Movements.Add(new AssetMovement
        {
            AssetId = x.Id, Date = x.InServiceDate, Type = AssetMovementType.Commissioning,
            Text = MovementText(AssetMovementType.Commissioning), Amount = p, Generated = true,
            CreatedAt = x.CreatedAt.AddTicks(1)
        });
        // A card already disposed with a disposal date also gets a generated disposal movement.
        if (x.Status == AssetStatus.Disposed && x.DisposalDate is { } dd)
            x.Movements.Add(new AssetMovement
            {
                AssetId = x.Id, Date = dd, Type = AssetMovementType.Disposal,
                Text = MovementText(AssetMovementType.Disposal), Amount = p, Generated = true,
                CreatedAt = x.CreatedAt.AddTicks(2)
            });
        return true;
    }

    // --- vyradenie majetku -------------------------------------------------------
    public static DisposalReason ReasonOf(string? code, string? text)
        => !string.IsNullOrWhiteSpace(code) ? AssetDisposal.ParseReason(code)
        : AssetDisposal.TryParseReason(text, out var r) ? r : DisposalReason.Liquidation;

    /// <summary>
    /// The reason is sent as the lowercased enum name; the lines are copied into DTOs in the same
    /// order.
    /// </summary>
    public static DisposalPreviewDto PreviewDto(DisposalComputation c) => new(
        c.Date,
        c.Reason.ToString().ToLowerInvariant(),
        c.AcquisitionPrice,
        c.DepreciatedBefore,
        c.ProRataDepreciation,
        c.DepreciatedTotal,
        c.ResidualValue,
        c.ResidualAccount,
        c.Proceeds,
        c.TaxProRataDepreciation,
        c.Lines.Select(l => new DisposalLineDto(l.Account, l.Debit, l.Credit, l.Text)).ToList());

    /// <summary>Pro-rata odpis do dátumu vyradenia + pohyb vyradenia + zaúčtovanie.</summary>
    public static async Task<DisposalComputation> DisposeAsync(AppDbContext db, DocumentService docs, Asset x, DateOnly date,
        DisposalReason reason, string? reasonText, decimal? proceeds, string? documentNumber)
    {
        // Karta bez pohybov dostane systémové obstaranie a zaradenie
        if (EnsureBaseMovements(x))
            foreach (var m in x.Movements)
                if (db.Entry(m).State != Microsoft.EntityFrameworkCore.EntityState.Added)
                    db.Entry(m).State = Microsoft.EntityFrameworkCore.EntityState.Added;

        // The period and fiscal year are resolved for the disposal date before the computation
        // that needs them.
        await docs.EnsureOpenPeriodAsync(date);
        var fy = await FiscalYears.ForDateAsync(db, x.CompanyId, date);
        var computation = AssetDisposal.Compute(x, date, reason, proceeds, fy?.From, fy?.To);
        var label = AssetDisposal.ReasonLabel(reason);
        // The journal lines are taken directly from the computation, each with its own text, and
        // then tagged with the card's cost center and project.
        var lines = computation.Lines.Select(l => DocumentService.Line(l.Account, l.Debit, l.Credit, null, l.Text)).ToList();
        await EnsureAccounts(db, x.CompanyId, lines);
        var entry = await docs.CreateEntryAsync(date, $"Vyradenie majetku {x.InventoryNumber} ({label})", WithSzcp(lines, x), null, x.Name, true);

        // Vyradenie prebehne v roku pohybu – pro-rata odpis (vrátane daňového)
        foreach (var p in x.Plan)
        {
            // Years before disposal are left untouched.
            if (p.Year < date.Year) continue;
            if (p.Year == date.Year)
            {
                // An already posted disposal-year row keeps its accounting amount and entry; only
                // its tax amount is replaced.
                if (!p.Posted)
                {
                    // The pro-rata amount is added to what was already posted that year: 100
                    // posted plus 150 pro rata gives 250.
                    p.AccountingAmount = Money.R2(p.PostedAmount + computation.ProRataDepreciation);
                    p.PostedAmount = p.AccountingAmount;
                    p.Posted = true;
                    // The row is linked to the disposal entry only if it has no entry yet.
                    p.JournalEntryId ??= entry.Id;
                }
                p.TaxAmount = computation.TaxProRataDepreciation;
            }
            else if (!p.Posted)
            {
                // roky po vyradení sa nepočítajú → plán končí dňom pohybu
                p.AccountingAmount = 0;
                // Unposted years after disposal are zeroed so the plan ends in the disposal year.
                p.TaxAmount = 0;
                p.PostedAmount = 0;
            }
        }
        // Residuals are recomputed over the whole plan after the year amounts changed.
        decimal run = x.AcquisitionPrice;
        foreach (var p in x.Plan.OrderBy(p => p.Year))
        {
            run -= p.AccountingAmount;
            p.ResidualAfter = Math.Max(0, run);
        }

        x.Status = AssetStatus.Disposed;
        x.DisposalDate = date;
        // Zápis vyradenia v evidencii má jasný začiatok „Vyradenie –“.
        var movementText = string.IsNullOrWhiteSpace(reasonText) ? "Vyradenie – " + label
            : reasonText.StartsWith("Vyradenie", StringComparison.OrdinalIgnoreCase) ? reasonText.Trim()
            : "Vyradenie – " + reasonText.Trim();
        // Only a sale with positive proceeds appends the price, for example " (predaj za 500.00
        // €)".
        if (reason == DisposalReason.Sale && proceeds is > 0)
            movementText += $" (predaj za {proceeds:0.00} €)";
        // The movement records the price at disposal and is marked Generated, so the movement
        // delete route refuses it.
        var disposal = new AssetMovement
        {
            AssetId = x.Id, Date = date, Type = AssetMovementType.Disposal, Text = movementText,
            Amount = x.AcquisitionPrice, DocumentNumber = documentNumber, Generated = true, JournalEntryId = entry.Id
        };
        x.Movements.Add(disposal);
        // Added to the set explicitly as well as to the collection so the caller's save inserts
        // it.
        db.AssetMovements.Add(disposal);
        // The handlers here ignore the returned computation; it is returned for other callers.
        return computation;
    }

    /// <summary>
    /// The credit account for commissioning and improvements depends only on whether the asset
    /// account starts with "01".
    /// </summary>
    private static string AcquisitionAccount(Asset x)
        => x.AssetAccount.StartsWith("01") ? "041.000" : "042.000";

    /// <summary>
    /// Date first, then creation time; this is the order used for "last movement" and for the DTO
    /// list.
    /// </summary>
    private static IEnumerable<AssetMovement> Ordered(IEnumerable<AssetMovement> ms)
        => ms.OrderBy(m => m.Date).ThenBy(m => m.CreatedAt);

    /// <summary>
    /// New accounts are only added to the context here; they are persisted by the caller's later
    /// SaveChangesAsync.
    /// </summary>
    internal static async Task EnsureAccounts(AppDbContext db, Guid companyId, List<JournalLine> lines)
    {
        // All existing account numbers are read into a set once, so each line is a simple lookup.
        var existing = await db.Accounts.Select(a => a.Number).ToHashSetAsync();
        // Each missing number is added once, typed by its first character: '0' gives Asset, '4'
        // gives Equity and anything else gives Expense.
        foreach (var n in lines.Select(l => l.AccountNumber).Distinct().Where(a => !existing.Contains(a)))
            db.Accounts.Add(new Account
            {
                CompanyId = companyId, Number = n, Name = "Doplnený účet",
                Type = n.StartsWith('0') ? AccountType.Asset : n.StartsWith('4') ? AccountType.Equity : AccountType.Expense
            });
    }

    /// <summary>
    /// Includes the plan ordered by year and all movements; an unknown id gives NotFound.
    /// </summary>
    private static async Task<Asset> Load(AppDbContext db, Guid id)
        => await db.Assets.Include(x => x.Plan.OrderBy(p => p.Year)).Include(x => x.Movements)
               .FirstOrDefaultAsync(x => x.Id == id)
           ?? throw ApiException.NotFound("Majetok");

    /// <summary>
    /// Non-numeric numbers count as 0, so "0007" and "ABC" give 8 and "0008"; an empty table gives
    /// "0001". "0000" sets a minimum width, so 9999 is followed by "10000".
    /// </summary>
    private static async Task<string> NextInventoryNumber(AppDbContext db)
    {
        var next = (await db.Assets.Select(x => x.InventoryNumber).ToListAsync())
            .Select(s => int.TryParse(s, out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
        return next.ToString("0000");
    }

    private static void Validate(AssetInput i)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Name)) errors["name"] = ["Názov je povinný."];
        if (i.AcquisitionPrice <= 0) errors["acquisitionPrice"] = ["Obstarávacia cena musí byť kladná."];
        // "and" binds tighter than "or", so groups below 0, or above 6 other than 99, are
        // rejected.
        if (i.Group is < 0 or > 6 and not 99) errors["group"] = ["Odpisová skupina musí byť 0 až 6 (99 = neodpisovaný majetok)."];
        if (i.InServiceDate < i.AcquisitionDate) errors["inServiceDate"] = ["Zaradenie nemôže byť pred obstaraním."];
        // Accelerated depreciation is accepted only for groups 2 and 3.
        if (i.Method == DepreciationMethod.Accelerated && i.Group is not (2 or 3))
            errors["method"] = ["Zrýchlené odpisovanie je možné len v odpisovej skupine 2 a 3 (§ 26 ods. 3 zákona o dani z príjmov)."];
        if (i.ProductionYear is { } py && (py < 1900 || py > DateTime.Today.Year + 1))
            errors["productionYear"] = ["Rok výroby musí byť v rozsahu 1900 až budúci rok."];
        // The else-if keeps one message per key: a negative value is reported before the check
        // against the price.
        if (i.OpeningTaxDepreciation < 0 || i.OpeningAccountingDepreciation < 0)
            errors["openingDepreciation"] = ["Oprávky nesmú byť záporné."];
        else if (i.OpeningTaxDepreciation > i.AcquisitionPrice || i.OpeningAccountingDepreciation > i.AcquisitionPrice)
            errors["openingDepreciation"] = ["Oprávky nemôžu presiahnuť obstarávaciu cenu."];
        if (i.OpeningDepreciationYear is { } oy && oy < i.InServiceDate.Year)
            errors["openingDepreciationYear"] = ["Rok oprávok nemôže byť pred rokom zaradenia."];
        // Any opening depreciation needs the year it applies to; create uses a null year to decide
        // whether to post commissioning.
        if (i.OpeningDepreciationYear is null && (i.OpeningTaxDepreciation > 0 || i.OpeningAccountingDepreciation > 0))
            errors["openingDepreciationYear"] = ["Pri oprávkach zadajte rok, ku ktorému platia."];
        // All errors are collected and thrown together, keyed by field name.
        if (errors.Count > 0) throw ApiException.Validation(errors);
    }

    /// <summary>
    /// Blank or whitespace text becomes null; anything else is trimmed.
    /// </summary>
    private static string? Nul(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>Úprava majetku: pred uzávierkou a bez zaúčtovaných odpisov plná editácia
    /// s prepočtom plánu; uzavretý/odpisovaný majetok → iba nefinančné polia.</summary>
    public static async Task<AssetDto> UpdateAsync(AppDbContext db, Guid id, AssetInput input)
    {
        Validate(input);
        await ValidateSzcpAsync(db, input);
        var x = await Load(db, id);
        // The uniqueness check excludes the card itself and compares a null input number as "",
        // the same value Apply would store.
        if (await db.Assets.AnyAsync(o => o.InventoryNumber == (input.InventoryNumber ?? "") && o.Id != id))
            throw ApiException.Conflict("Inventárne číslo už existuje.");
        // Cards with a closed in-service date, or with any plan row linked to an entry or flagged
        // TaxApplied, are limited to non-financial edits.
        if (await AssetClosings.IsLockedAsync(db, x.InServiceDate)
            || x.Plan.Any(p => p.JournalEntryId != null || p.TaxApplied))
        {
            // Any financial difference in the input is refused as a whole rather than partly
            // applied.
            if (ChangesFinancialFields(x, input))
                throw ApiException.Conflict("Majetok po uzávierke alebo so zaúčtovanými odpismi: možno meniť len nefinančné polia (názov, výrobca, výrobné číslo, rok výroby, KP, umiestnenie, zodpovedná osoba, poznámka, SZČP).");
            ApplyNonFinancial(x, input);
            await db.SaveChangesAsync();
            return ToDto(x, true);
        }

        // The old price is kept before Apply so the generated movements can be shifted by the
        // difference.
        decimal oldPrice = x.AcquisitionPrice;
        Apply(x, input);
        EnsureBaseMovements(x);
        // Raising the price from 1000 to 1200 gives a delta of 200, which is added to the
        // generated acquisition and commissioning amounts.
        decimal delta = x.AcquisitionPrice - oldPrice;
        // systémové pohyby obstarania a zaradenia sledujú cenu a dátumy karty
        foreach (var m in x.Movements.Where(m => m.Generated && (m.Type is AssetMovementType.Acquisition or AssetMovementType.Commissioning)))
        {
            m.Amount = Money.R2(m.Amount + delta);
            m.Date = m.Type == AssetMovementType.Acquisition ? x.AcquisitionDate : x.InServiceDate;
        }
        // Years flagged Posted are remembered before the plan is dropped, and the same years are
        // flagged again on the rebuilt rows.
        var posted = x.Plan.Where(p => p.Posted).Select(p => p.Year).ToHashSet();
        // All old rows are deleted and the rebuilt rows are marked Added, so the save replaces the
        // plan completely.
        db.DepreciationRows.RemoveRange(x.Plan);
        x.Plan.Clear();
        Briremex.Api.Features.Assets.DepreciationPlans.Rebuild(x);
        foreach (var p in x.Plan)
        {
            db.Entry(p).State = Microsoft.EntityFrameworkCore.EntityState.Added;
            if (posted.Contains(p.Year)) p.Posted = true;
        }
        await db.SaveChangesAsync();
        return ToDto(x, true);
    }

    /// <summary>
    /// The input is normalized the same way Apply does (rounding, trimming, Nul, null years as 0),
    /// so unchanged values are not seen as changes.
    /// </summary>
    private static bool ChangesFinancialFields(Asset x, AssetInput i)
        => x.AcquisitionDate != i.AcquisitionDate || x.InServiceDate != i.InServiceDate
           || x.AcquisitionPrice != Money.R2(i.AcquisitionPrice) || x.Group != i.Group || x.Method != i.Method
           || x.AccountingYears != (i.AccountingYears ?? 0) || x.AssetAccount != i.AssetAccount.Trim()
           || x.DepreciationAccount != i.DepreciationAccount.Trim() || x.ExpenseAccount != i.ExpenseAccount.Trim()
           || x.IsLeasedOut != i.IsLeasedOut || x.IsPersonalUse != i.IsPersonalUse
           || x.TaxClassItem != Nul(i.TaxClassItem)
           || x.OpeningTaxDepreciation != Money.R2(i.OpeningTaxDepreciation)
           || x.OpeningAccountingDepreciation != Money.R2(i.OpeningAccountingDepreciation)
           || x.OpeningDepreciationYear != i.OpeningDepreciationYear;

    /// <summary>
    /// Sets only fields that do not affect amounts, dates or accounts; the inventory number and the
    /// cost center and project are included.
    /// </summary>
    private static void ApplyNonFinancial(Asset x, AssetInput i)
    {
        x.InventoryNumber = i.InventoryNumber?.Trim() ?? "";
        x.Name = i.Name.Trim(); x.Note = Nul(i.Note); x.Manufacturer = Nul(i.Manufacturer);
        x.ProductionYear = i.ProductionYear; x.SerialNumber = Nul(i.SerialNumber); x.Kp = Nul(i.Kp);
        x.Location = Nul(i.Location); x.ResponsiblePerson = Nul(i.ResponsiblePerson);
        x.CostCenterId = i.CostCenterId; x.ProjectId = i.ProjectId;
    }

    /// <summary>
    /// Copies every field, normalizing text with Trim or Nul and rounding amounts; the inventory
    /// number becomes "" when missing.
    /// </summary>
    private static void Apply(Asset x, AssetInput i)
    {
        x.InventoryNumber = i.InventoryNumber?.Trim() ?? "";
        x.Name = i.Name.Trim();
        x.AcquisitionDate = i.AcquisitionDate;
        x.InServiceDate = i.InServiceDate;
        x.AcquisitionPrice = Money.R2(i.AcquisitionPrice);
        x.Group = i.Group;
        x.Method = i.Method;
        // A null term is stored as 0, which the plan builders read as "use the tax term".
        x.AccountingYears = i.AccountingYears ?? 0;
        x.AssetAccount = i.AssetAccount.Trim();
        x.DepreciationAccount = i.DepreciationAccount.Trim();
        x.ExpenseAccount = i.ExpenseAccount.Trim();
        x.Note = Nul(i.Note);
        x.Manufacturer = Nul(i.Manufacturer);
        x.ProductionYear = i.ProductionYear;
        x.SerialNumber = Nul(i.SerialNumber);
        x.Kp = Nul(i.Kp);
        x.TaxClassItem = Nul(i.TaxClassItem);
        x.IsLeasedOut = i.IsLeasedOut;
        x.IsPersonalUse = i.IsPersonalUse;
        x.Location = Nul(i.Location);
        x.ResponsiblePerson = Nul(i.ResponsiblePerson);
        x.CostCenterId = i.CostCenterId;
        x.ProjectId = i.ProjectId;
        x.OpeningTaxDepreciation = Money.R2(i.OpeningTaxDepreciation);
        x.OpeningAccountingDepreciation = Money.R2(i.OpeningAccountingDepreciation);
        x.OpeningDepreciationYear = i.OpeningDepreciationYear;
    }

    /// <summary>
    /// The list view passes plan false and gets no plan rows or movements, but the depreciation
    /// totals are still computed from the plan.
    /// </summary>
    private static AssetDto ToDto(Asset x, bool plan)
    {
        // Accounting depreciation counts only posted rows, so the residual in the DTO is the price
        // minus what has been booked.
        decimal depreciated = x.Plan.Where(p => p.Posted).Sum(p => p.AccountingAmount);
        // Tax depreciation counts rows that are either tax-applied or posted.
        decimal taxDepreciated = x.Plan.Where(p => p.TaxApplied || p.Posted).Sum(p => p.TaxAmount);
        var rows = new List<DepreciationRowDto>();
        if (plan)
        {
            // The per-row tax residual runs down from the price through every row, posted or not,
            // and is kept at zero or above.
            decimal run = x.AcquisitionPrice;
            foreach (var p in x.Plan.OrderBy(p => p.Year))
            {
                run -= p.TaxAmount;
                rows.Add(new DepreciationRowDto(p.Year, p.TaxAmount, p.AccountingAmount, p.ResidualAfter, p.Posted, p.JournalEntryId, Math.Max(0, run), p.TaxApplied));
            }
        }
        return new AssetDto(x.Id, x.InventoryNumber, x.Name, x.AcquisitionDate, x.InServiceDate, x.AcquisitionPrice,
            x.Group, x.Method, x.TaxYears, x.AccountingYears, x.AssetAccount, x.DepreciationAccount, x.ExpenseAccount,
            x.AcquisitionPrice - depreciated, depreciated, x.Status, x.DisposalDate, x.Note, rows,
            x.Manufacturer, x.ProductionYear, x.SerialNumber, x.Kp, x.TaxClassItem, x.IsLeasedOut, x.IsPersonalUse,
            x.Location, x.ResponsiblePerson, taxDepreciated, x.AcquisitionPrice - taxDepreciated,
            plan ? Ordered(x.Movements).Select(m => new AssetMovementDto(m.Id, m.Date, m.Type, m.Text, m.Amount, m.DocumentNumber, m.Generated, m.JournalEntryId)).ToList() : [],
            x.CostCenterId, x.ProjectId,
            x.OpeningTaxDepreciation, x.OpeningAccountingDepreciation, x.OpeningDepreciationYear);
    }
}
