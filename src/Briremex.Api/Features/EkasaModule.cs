/*
 * Serves the HTTP endpoints under /ekasa for managing e-kasa registration registers and for
 * recording e-kasa receipt data against accounting documents. Register routes list, create, update
 * and delete registers; receipt routes return a paged list, per-register totals, a CSV export, and
 * store receipt data on one document. Each handler calls cc.RequireCompany() before touching the
 * database, and the create handler uses its return value as the new register's CompanyId. Queries
 * go through AppDbContext and are shaped by static Ekasa helpers into DTOs.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public sealed class EkasaModule : IEndpointModule
{
    /// <summary>
    /// Map uses Prefix as the route group, and the Created location below repeats it after /api.
    /// </summary>
    public string Prefix => "/ekasa";
    public string PermissionModule => "sklad";

    /// <summary>
    /// All routes hang off the secured group passed in, so they inherit whatever that group
    /// applies.
    /// </summary>
    public void Map(RouteGroupBuilder secured)
    {
        var ekasa = secured.MapGroup(Prefix);

        // ---- Registračné pokladnice e-kasa ----
        var regs = ekasa.MapGroup("/registers");
        regs.MapGet("", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Sorting by IsActive descending puts active registers first, then orders each part by
            // Code.
            var registers = await db.EkasaRegisters.AsNoTracking().OrderByDescending(x => x.IsActive).ThenBy(x => x.Code).ToListAsync();
            var counts = await Ekasa.ReceiptCountsAsync(db);
            // Priradená fiskálna pokladnica (napojenie na kódy pre pokladničnú správu).
            var cashCodes = await Ekasa.CashRegisterCodesAsync(db, registers);
            // GetValueOrDefault gives 0 for a register that has no entry in counts.
            return registers.Select(x => Ekasa.ToDto(x, counts.GetValueOrDefault(x.Id), cashCodes)).ToList();
        }).Produces<List<EkasaRegisterDto>>();

        regs.MapPost("", async (EkasaRegisterInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            await Ekasa.ValidateAsync(db, input);
            var code = Ekasa.NormalizeCode(input.Code);
            // The uniqueness check compares the normalized code, so two inputs that NormalizeCode
            // maps to the same value conflict with 409 ekasa_register_code_exists.
            if (await db.EkasaRegisters.AnyAsync(x => x.Code == code))
                throw ApiException.Conflict($"Pokladnica e-kasa s kódom {code} už existuje.", "ekasa_register_code_exists");

            // CompanyId is set before Apply copies the input, and the receipt count is passed as 0
            // because the register is new.
            var reg = new EkasaRegister { CompanyId = companyId };
            Ekasa.Apply(reg, input);
            db.EkasaRegisters.Add(reg);
            await db.SaveChangesAsync();
            // reg.Id is read only after SaveChangesAsync, once the saved entity carries its key.
            return Results.Created($"/api/ekasa/registers/{reg.Id}", Ekasa.ToDto(reg, 0, await Ekasa.CashRegisterCodesAsync(db, [reg])));
        }).Produces<EkasaRegisterDto>(StatusCodes.Status201Created);

        regs.MapPut("/{id:guid}", async (Guid id, EkasaRegisterInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            await Ekasa.ValidateAsync(db, input);
            var reg = await db.EkasaRegisters.FindAsync(id) ?? throw ApiException.NotFound("Registračná pokladnica e-kasa");
            var code = Ekasa.NormalizeCode(input.Code);
            // The x.Id != id condition excludes the register itself, so saving it with its own
            // unchanged code does not conflict.
            if (await db.EkasaRegisters.AnyAsync(x => x.Code == code && x.Id != id))
                throw ApiException.Conflict($"Pokladnica e-kasa s kódom {code} už existuje.", "ekasa_register_code_exists");
            Ekasa.Apply(reg, input);
            await db.SaveChangesAsync();
            // The receipt count is read from Documents after saving, to fill the returned DTO.
            var receiptCount = await db.Documents.CountAsync(d => d.EkasaRegisterId == id);
            return Results.Ok(Ekasa.ToDto(reg, receiptCount, await Ekasa.CashRegisterCodesAsync(db, [reg])));
        }).Produces<EkasaRegisterDto>();

        // Vymazanie je povolené len pre registračné pokladnice bez dokladov (aby sa
        // nevytrhol odkaz zo snapshotu). Inak ju možno len deaktivovať (IsActive=false).
        regs.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var reg = await db.EkasaRegisters.FindAsync(id) ?? throw ApiException.NotFound("Registračná pokladnica e-kasa");
            // The two outcomes use different statuses: 200 with EkasaRegisterDeleteResult(true)
            // means it was only deactivated, and 204 means it was removed.
            if (await db.Documents.AnyAsync(d => d.EkasaRegisterId == id))
            {
                // Mäkké – len vypnutie vo výbere.
                reg.IsActive = false;
                await db.SaveChangesAsync();
                return Results.Ok(new EkasaRegisterDeleteResult(true));
            }
            db.EkasaRegisters.Remove(reg);
            await db.SaveChangesAsync();
            return Results.NoContent();
        })
        .Produces<EkasaRegisterDeleteResult>()
        .Produces(StatusCodes.Status204NoContent);

        // ---- Evidencia účtovných dokladov z e-kasa ----
        var receipts = ekasa.MapGroup("/receipts");
        receipts.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = Ekasa.Filter(db.Documents.AsNoTracking(), req);
            // The total is counted after filtering but before sorting and paging, so it covers
            // every match, not just the page.
            var total = await query.CountAsync();

            var desc = q.Dir.Equals("desc", StringComparison.OrdinalIgnoreCase);
            // Sort keys match case-insensitively, and any other or missing key falls back to
            // IssueDate then Number; for example sort=Gross with dir=DESC orders by TotalGross
            // descending.
            query = q.Sort?.ToLowerInvariant() switch
            {
                "number"  => desc ? query.OrderByDescending(x => x.Number)  : query.OrderBy(x => x.Number),
                "partner" => desc ? query.OrderByDescending(x => x.PartnerName) : query.OrderBy(x => x.PartnerName),
                "gross"   => desc ? query.OrderByDescending(x => x.TotalGross) : query.OrderBy(x => x.TotalGross),
                "receipt" => desc ? query.OrderByDescending(x => x.EkasaReceiptId) : query.OrderBy(x => x.EkasaReceiptId),
                "sent"    => desc ? query.OrderByDescending(x => x.EkasaSentAt) : query.OrderBy(x => x.EkasaSentAt),
                _         => desc ? query.OrderByDescending(x => x.IssueDate).ThenByDescending(x => x.Number)
                                  : query.OrderBy(x => x.IssueDate).ThenBy(x => x.Number),
            };
            // Registers are loaded only for the documents on this page, after Skip and Take.
            var items = await query.Skip(q.Skip).Take(q.Take).ToListAsync();
            var registers = await Ekasa.RegistersOfAsync(db, items);
            return new Paged<EkasaReceiptDto>(items.Select(d => Ekasa.ToReceipt(d, registers)).ToList(), total, q.Page, q.Take);
        }).Produces<Paged<EkasaReceiptDto>>();

        receipts.MapGet("/summary", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Grouping by the nullable EkasaRegisterId keeps documents with no register as their
            // own group; Missing counts documents that have no EkasaReceiptId.
            var totals = await Ekasa.Filter(db.Documents.AsNoTracking(), req, forSummary: true)
                .GroupBy(d => d.EkasaRegisterId)
                .Select(gr => new
                {
                    RegisterId = (Guid?)gr.Key,
                    Count = gr.Count(),
                    Missing = gr.Count(d => d.EkasaReceiptId == null),
                    Gross = gr.Sum(d => d.TotalGross),
                })
                .ToListAsync();
            var ids = totals.Where(x => x.RegisterId.HasValue).Select(x => x.RegisterId!.Value).ToList();
            // The register lookup is skipped when no group has a register id.
            var registers = ids.Count == 0
                ? new Dictionary<Guid, EkasaRegister>()
                : await db.EkasaRegisters.AsNoTracking().Where(x => ids.Contains(x.Id)).ToDictionaryAsync(x => x.Id);
            var registerTotals = totals
                .Select(x => new EkasaRegisterTotalDto(
                    x.RegisterId,
                    x.RegisterId.HasValue && registers.TryGetValue(x.RegisterId.Value, out var reg) ? reg.Code : null,
                    x.RegisterId.HasValue && registers.TryGetValue(x.RegisterId.Value, out var reg2) ? reg2.Name : null,
                    x.Count,
                    x.Missing,
                    Money.R2(x.Gross)))
                .OrderBy(x => x.Code == null ? 1 : 0) // najprv priradené, potom "nepriradené"
                .ThenBy(x => x.Code).ToList();
            return new EkasaReceiptSummaryDto(
                totals.Sum(x => x.Count),
                totals.Sum(x => x.Count - x.Missing),
                totals.Sum(x => x.Missing),
                Money.R2(totals.Sum(x => x.Gross)),
                registerTotals);
        }).Produces<EkasaReceiptSummaryDto>();

        receipts.MapGet("/export", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // The export uses the same filter with a fixed date-then-number order; rows beyond
            // Ekasa.ExportLimit are not included.
            var items = await Ekasa.Filter(db.Documents.AsNoTracking(), req)
                .OrderBy(x => x.IssueDate).ThenBy(x => x.Number)
                .Take(Ekasa.ExportLimit)
                .ToListAsync();
            var registers = await Ekasa.RegistersOfAsync(db, items);
            var dtos = items.Select(d => Ekasa.ToReceipt(d, registers));
            // The file name carries the UTC time of the export down to the minute.
            return Results.File(Ekasa.Csv(dtos), "text/csv; charset=utf-8", $"evidencia-dokladov-ekasa-{DateTime.UtcNow:yyyyMMdd-HHmm}.csv");
        });

        receipts.MapPost("/{documentId:guid}", async (Guid documentId, EkasaReceiptInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // The document is loaded with tracking so that the changes ApplyReceiptAsync makes are
            // written by SaveChangesAsync.
            var d = await db.Documents.FirstOrDefaultAsync(x => x.Id == documentId) ?? throw ApiException.NotFound("Doklad");
            // The lock check runs before the type check, so a locked document returns
            // document_locked whatever its type.
            if (d.IsLocked) throw ApiException.Conflict("Doklad je zamknutý (ZAM) – najprv ho odomknite.", "document_locked");
            if (!Ekasa.AllowsReceipt(d.Type)) throw ApiException.BadRequest("Údaje dokladu z eKasy možno evidovať len na pokladničnom doklade, odoslanej faktúre, dobropise alebo preddavkovej faktúre.", "ekasa_document_type");
            await Ekasa.ApplyReceiptAsync(db, d, input);
            // UpdatedAt is stamped after the receipt data is applied and before the single save.
            d.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            var registers = await Ekasa.RegistersOfAsync(db, [d]);
            return Results.Ok(Ekasa.ToReceipt(d, registers));
        }).Produces<EkasaReceiptDto>();
    }
}
