/*
 * Exposes HTTP endpoints to list, summarize, read, create, update, delete, issue and return
 * serial-number or batch records of stock items. Every handler first calls cc.RequireCompany(),
 * then loads or changes records through AppDbContext and answers with a DTO built by
 * StockSerials.ToDto from lookups loaded by StockSerials.LookupsAsync. A null IssuedAt marks a
 * record as on stock, and a non-null one marks it as issued. Delete, issue and return each branch
 * on that state. Create, update and return refuse a serial number that another on-stock record of
 * the same card already holds.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Sklad – evidencia výrobných čísiel / šarží. Každý záznam je buď PRIJATÝ
/// na sklad (<see cref="StockSerial.ReceivedMovementId"/> – odkiaľ vzniklo) alebo VYDANÝ
/// (<see cref="StockSerial.IssuedAt"/>/<see cref="StockSerial.IssuedMovementId"/> – ktorou výdajkou). Vydaný záznam nemožno zmazať,
/// len vrátiť na sklad.</summary>
public sealed class StockSerialModule : IEndpointModule
{
    /// <summary>
    /// Prefix is used both for the route group and for the Location header of created records, so
    /// changing it moves both.
    /// </summary>
    public string Prefix => "/stock/serials";
    public string PermissionModule => "sklad";

    public void Map(RouteGroupBuilder secured)
    {
        // Every route below is added to a subgroup under Prefix.
        var g = secured.MapGroup(Prefix);

        g.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = StockSerials.Filter(db, req);
            // The total is counted before sorting and paging, so it covers every filtered row, not
            // just the returned page.
            var total = await query.CountAsync();
            // Any Dir other than "desc", compared case-insensitively, sorts ascending.
            var desc = q.Dir.Equals("desc", StringComparison.OrdinalIgnoreCase);
            // A missing or unknown sort key falls back to ReceivedAt then CreatedAt; serial and
            // batch each use the other as a tiebreaker.
            query = (q.Sort?.ToLowerInvariant()) switch
            {
                "serial" => desc ? query.OrderByDescending(x => x.SerialNumber).ThenByDescending(x => x.BatchCode) : query.OrderBy(x => x.SerialNumber).ThenBy(x => x.BatchCode),
                "batch" => desc ? query.OrderByDescending(x => x.BatchCode).ThenByDescending(x => x.SerialNumber) : query.OrderBy(x => x.BatchCode).ThenBy(x => x.SerialNumber),
                "expires" => desc ? query.OrderByDescending(x => x.ExpiresAt) : query.OrderBy(x => x.ExpiresAt),
                "issued" => desc ? query.OrderByDescending(x => x.IssuedAt) : query.OrderBy(x => x.IssuedAt),
                "quantity" => desc ? query.OrderByDescending(x => x.Quantity) : query.OrderBy(x => x.Quantity),
                _ => desc ? query.OrderByDescending(x => x.ReceivedAt).ThenByDescending(x => x.CreatedAt) : query.OrderBy(x => x.ReceivedAt).ThenBy(x => x.CreatedAt),
            };
            var rows = await query.Skip(q.Skip).Take(q.Take).ToListAsync();
            // Lookups are loaded once for the whole page instead of per row.
            var l = await StockSerials.LookupsAsync(db, rows);
            return new Paged<StockSerialDto>(rows.Select(r => StockSerials.ToDto(r, l)).ToList(), total, q.Page, q.Take);
        }).Produces<Paged<StockSerialDto>>();

        // Dashboard súhrn (voliteľne pre jednu kartu): na sklade, vydané, po exspirácii, expiruje do 30 dní.
        g.MapGet("/summary", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // Dates come from the server's local clock; for example, a today of 1 March gives a
            // soon of 31 March, inclusive.
            var today = DateOnly.FromDateTime(DateTime.Today);
            var soon = today.AddDays(30);
            var query = db.StockSerials.AsNoTracking();
            // An absent or unparsable itemId is ignored, and all cards are counted.
            if (Guid.TryParse(req.Query["itemId"], out var itemId)) query = query.Where(x => x.StockItemId == itemId);
            // The four counts run as separate queries, and onStock plus issued equals every
            // matched record.
            var onStock = await query.CountAsync(x => x.IssuedAt == null);
            var issued = await query.CountAsync(x => x.IssuedAt != null);
            // Only on-stock records count as expired or expiring, and a record expiring today
            // counts as expiring soon rather than expired because this test is strictly earlier
            // than today.
            var expired = await query.CountAsync(x => x.IssuedAt == null && x.ExpiresAt != null && x.ExpiresAt < today);
            var expiringSoon = await query.CountAsync(x => x.IssuedAt == null && x.ExpiresAt != null && x.ExpiresAt >= today && x.ExpiresAt <= soon);
            return new StockSerialSummaryDto(onStock, issued, expired, expiringSoon);
        }).Produces<StockSerialSummaryDto>();

        g.MapGet("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // The record is read without tracking because nothing here is saved.
            var s = await db.StockSerials.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id) ?? throw ApiException.NotFound("Výrobné číslo / šarža");
            return StockSerials.ToDto(s, await StockSerials.LookupsAsync(db, [s]));
        }).Produces<StockSerialDto>();

        // Spätná / ručná evidencia: pripoj číslo už prijatej položky (napr. doplnenie karty, ktorá sa teraz sleduje).
        g.MapPost("", async (StockSerialInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var company = cc.RequireCompany();
            // ValidateAsync returns the stock card, whose Id and Code are used below.
            var item = await StockSerials.ValidateAsync(db, input);
            var serial = StockSerials.Trim(input.SerialNumber);
            // The duplicate check only looks at on-stock records of the same card, so an issued
            // record with the same number does not block; a null trimmed serial, such as a
            // batch-only record, skips the check.
            if (serial is not null && await db.StockSerials.AnyAsync(s => s.StockItemId == item.Id && s.SerialNumber == serial && s.IssuedAt == null))
                throw ApiException.Conflict($"Výrobné číslo {serial} karty {item.Code} už je na sklade.", "serial_on_stock");
            StockMovement? source = null;
            // An optional receipt link must exist and be of type Receipt.
            if (input.ReceivedMovementId is { } rid)
            {
                source = await db.StockMovements.FirstOrDefaultAsync(m => m.Id == rid)
                    ?? throw ApiException.NotFound("Príjemka");
                if (source.Type != StockMovementType.Receipt)
                    throw ApiException.BadRequest($"Pohyb {source.Number} nie je príjemka.", "serial_movement_type");
            }
            // ReceivedAt is taken from the input, then from the receipt's date, then today.
            var st = new StockSerial { CompanyId = company, StockItemId = item.Id, ReceivedMovementId = source?.Id, ReceivedAt = input.ReceivedAt ?? source?.Date ?? DateOnly.FromDateTime(DateTime.Today) };
            // Apply copies the remaining input fields after the keys and link set above.
            StockSerials.Apply(st, input);
            db.StockSerials.Add(st);
            await db.SaveChangesAsync();
            // The Location URL is built as "/api" plus Prefix plus the new Id.
            return Results.Created($"/api{Prefix}/{st.Id}", StockSerials.ToDto(st, await StockSerials.LookupsAsync(db, [st])));
        }).Produces<StockSerialDto>(201);

        g.MapPut("/{id:guid}", async (Guid id, StockSerialInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var st = await db.StockSerials.FirstOrDefaultAsync(s => s.Id == id) ?? throw ApiException.NotFound("Výrobné číslo / šarža");
            // The card is compared before validation, so a changed card is rejected whatever else
            // the input holds.
            if (input.StockItemId != st.StockItemId)
                throw ApiException.BadRequest("Skladovú kartu výrobného čísla nemožno zmeniť – riadok zmažte a založte znova.", "serial_item_change");
            var item = await StockSerials.ValidateAsync(db, input);
            var serial = StockSerials.Trim(input.SerialNumber);
            // Issued records skip the check, and the record itself is excluded, so saving an
            // unchanged serial does not conflict with itself.
            if (serial is not null && st.IssuedAt is null && await db.StockSerials.AnyAsync(s => s.StockItemId == item.Id && s.SerialNumber == serial && s.IssuedAt == null && s.Id != st.Id))
                throw ApiException.Conflict($"Výrobné číslo {serial} karty {item.Code} už je na sklade.", "serial_on_stock");
            // A different id is checked and linked, the same id keeps the link, and a null id
            // clears it, so clients must resend the current id to keep the link.
            if (input.ReceivedMovementId is { } rid && rid != st.ReceivedMovementId)
            {
                var rm = await db.StockMovements.FirstOrDefaultAsync(m => m.Id == rid) ?? throw ApiException.NotFound("Príjemka");
                if (rm.Type != StockMovementType.Receipt) throw ApiException.BadRequest($"Pohyb {rm.Number} nie je príjemka.", "serial_movement_type");
                st.ReceivedMovementId = rm.Id;
            }
            else if (input.ReceivedMovementId is null) st.ReceivedMovementId = null;
            // Unlike the receipt link, an absent ReceivedAt leaves the stored date unchanged.
            if (input.ReceivedAt is { } d) st.ReceivedAt = d;
            StockSerials.Apply(st, input);
            await db.SaveChangesAsync();
            return StockSerials.ToDto(st, await StockSerials.LookupsAsync(db, [st]));
        }).Produces<StockSerialDto>();

        // Zmazať možno len nevydaný záznam; vydaný je história výdaja – ak bol výdaj omylom, najprv ho treba vrátiť na sklad.
        g.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var st = await db.StockSerials.FirstOrDefaultAsync(s => s.Id == id) ?? throw ApiException.NotFound("Výrobné číslo / šarža");
            // Only on-stock records can be removed.
            if (st.IssuedAt is not null)
                throw ApiException.Conflict("Vydané výrobné číslo / šaržu nemožno zmazať – je to história výdaja; ak bol výdaj omylom, použite Vrátiť na sklad.", "serial_issued");
            db.StockSerials.Remove(st);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(204);

        // Výdaj nevydaného záznamu (voliteľne k výdajke / dokladu); dátum výdaja zo vstupu, z výdajky, z dokladu alebo dnešný.
        g.MapPost("/{id:guid}/issue", async (Guid id, StockSerialIssueInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var st = await db.StockSerials.FirstOrDefaultAsync(s => s.Id == id) ?? throw ApiException.NotFound("Výrobné číslo / šarža");
            // Issuing twice is a conflict, and the message shows the earlier issue date.
            if (st.IssuedAt is not null)
                throw ApiException.Conflict($"{StockSerials.Label(st)} je už vydané ({st.IssuedAt:d. M. yyyy}).", "serial_issued");
            StockMovement? mv = null;
            if (input.MovementId is { } mid)
            {
                mv = await db.StockMovements.FirstOrDefaultAsync(m => m.Id == mid) ?? throw ApiException.NotFound("Výdajka");
                if (mv.Type != StockMovementType.Issue) throw ApiException.BadRequest($"Pohyb {mv.Number} nie je výdajka.", "serial_movement_type");
            }
            Document? doc = null;
            if (input.DocumentId is { } did)
            {
                doc = await db.Documents.FirstOrDefaultAsync(d => d.Id == did) ?? throw ApiException.NotFound("Doklad");
            }
            // For example, with no input date and a linked issue movement, the movement's Date is
            // used; without either, the document's IssueDate is used, and otherwise today.
            var issuedAt = input.IssuedAt ?? mv?.Date ?? doc?.IssueDate ?? DateOnly.FromDateTime(DateTime.Today);
            // An explicit document wins over the movement's own DocumentId, and the response is
            // built from the record Issue returns, which is used instead of st.
            var s = StockSerials.Issue(db, st, input.Quantity, mv?.Id, doc?.Id ?? mv?.DocumentId, issuedAt);
            await db.SaveChangesAsync();
            return StockSerials.ToDto(s, await StockSerials.LookupsAsync(db, [s]));
        }).Produces<StockSerialDto>();

        // Vrátenie na sklad: vydaný záznam je znova na sklade – možno ho opäť vydať alebo zmazať.
        g.MapPost("/{id:guid}/return", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var st = await db.StockSerials.FirstOrDefaultAsync(s => s.Id == id) ?? throw ApiException.NotFound("Výrobné číslo / šarža");
            // Only issued records can be returned.
            if (st.IssuedAt is null)
                throw ApiException.Conflict($"{StockSerials.Label(st)} je na sklade – nie je čo vrátiť.", "serial_on_stock");
            // Ak bolo rovnaké výrobné číslo karty medzitým znova prijaté na sklad, vrátenie by narazilo na unikátny index –
            // namiesto holej DbUpdateException/500 vráti hlášku.
            if (st.SerialNumber is { } sn && await db.StockSerials.AnyAsync(s => s.StockItemId == st.StockItemId && s.SerialNumber == sn && s.IssuedAt == null))
                throw ApiException.Conflict($"Výrobné číslo {sn} už je na sklade (bolo prijaté znova) – vrátiť nemožno.", "serial_on_stock");
            // Return changes the tracked record, which SaveChangesAsync then persists before the
            // DTO is built from it.
            StockSerials.Return(st);
            await db.SaveChangesAsync();
            return StockSerials.ToDto(st, await StockSerials.LookupsAsync(db, [st]));
        }).Produces<StockSerialDto>();
    }
}
