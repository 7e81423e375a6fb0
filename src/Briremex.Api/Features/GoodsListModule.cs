/*
 * Maps the HTTP endpoints for goods lists: paged listing, a delivery-note candidate lookup, read,
 * create, replace, delete, building a list from delivery notes, adding notes to an existing list,
 * invoicing, reopening and PDF export. Every handler first calls RequireCompany, and the work is
 * passed to GoodsLists helpers. A list moves between Open and Invoiced. Edits, deletion, adding
 * notes and invoicing all pass EnsureOpen first. Invoicing stamps the linked delivery notes with
 * the invoice id and number. Reopening is allowed only once that invoice is missing or cancelled,
 * and it clears those stamps again.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>CRUD súpisiek tovaru + fakturácia súpisky.</summary>
public sealed class GoodsListModule : IEndpointModule
{
    /// <summary>
    /// The Location headers below write "/api/goods-lists" out literally instead of using this
    /// value, so changing the prefix means changing them too.
    /// </summary>
    public string Prefix => "/goods-lists";
    public string? PermissionModule => "fakturacia";

    public void Map(RouteGroupBuilder secured)
    {
        var g = secured.MapGroup(Prefix);

        g.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var source = GoodsLists.Filter(db.GoodsLists.AsNoTracking(), req);
            // The count is taken on the filtered query before sorting and paging, so the total
            // covers all matches, not just the returned page.
            var count = await source.CountAsync();
            // The line count is projected inside the query, so the database computes it and the
            // line rows are not loaded.
            var list = await GoodsLists.Sort(source, q.Sort, q.Dir == "desc").Skip(q.Skip).Take(q.Take)
                .Select(x => new { List = x, Count = x.Lines.Count }).ToListAsync();
            return Results.Ok(new Paged<GoodsListDto>(list.Select(x => GoodsLists.ToDto(x.List, false, x.Count)).ToList(), count, q.Page, q.Take));
        }).Produces<Paged<GoodsListDto>>(200);

        g.MapGet("/delivery-notes", async (
            [FromQuery] Guid partnerId, [FromQuery] DateOnly? from, [FromQuery] DateOnly? to,
            AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // The partner itself is discarded. The lookup only turns an unknown partnerId into a
            // NotFound error before candidates are searched.
            _ = await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == partnerId)
                ?? throw ApiException.NotFound("Partner");
            return Results.Ok(await GoodsLists.CandidatesAsync(db, partnerId, from, to));
        }).Produces<List<DeliveryNoteCandidateDto>>(200);

        g.MapGet("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(GoodsLists.ToDto(await GoodsLists.LoadAsync(db, id, tracked: false)));
        }).Produces<GoodsListDto>(200);

        // Ručná súpiska.
        g.MapPost("", async (GoodsListInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            GoodsLists.Validate(input);
            var gl = new GoodsList { CompanyId = companyId };
            // Lines and header fields come from the input before Add. The list is then saved
            // through SaveNumberedAsync with the year of the input date.
            await GoodsLists.ApplyAsync(db, gl, input);
            db.GoodsLists.Add(gl);
            await GoodsLists.SaveNumberedAsync(db, gl, input.Date.Year);
            return Results.Created($"/api/goods-lists/{gl.Id}", GoodsLists.ToDto(gl));
        }).Produces<GoodsListDto>(201);

        g.MapPut("/{id:guid}", async (Guid id, GoodsListInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            GoodsLists.Validate(input);
            var gl = await GoodsLists.LoadAsync(db, id, tracked: true);
            GoodsLists.EnsureOpen(gl);
            // The existing lines are removed before ApplyAsync, so a PUT replaces the whole line
            // set rather than merging into it.
            db.GoodsListLines.RemoveRange(gl.Lines);
            await GoodsLists.ApplyAsync(db, gl, input);
            gl.UpdatedAt = DateTime.UtcNow;
            // Only a change of year goes through SaveNumberedAsync. For example, a 2024 list
            // redated into 2025 is saved with year 2025, while a date change within the same year
            // is a plain save.
            if (gl.Year != input.Date.Year)
                await GoodsLists.SaveNumberedAsync(db, gl, input.Date.Year);
            else
                await db.SaveChangesAsync();
            return Results.Ok(GoodsLists.ToDto(gl));
        }).Produces<GoodsListDto>(200);

        g.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var gl = await GoodsLists.LoadAsync(db, id, tracked: true);
            GoodsLists.EnsureOpen(gl);
            db.GoodsLists.Remove(gl);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(204);

        g.MapPost("/from-delivery-notes", async (GoodsListFromDeliveryNotesInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // A missing partner is reported as a validation error on the partnerId field, because
            // the id comes from the request body rather than the route.
            var partner = await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == input.PartnerId)
                ?? throw ApiException.Validation(new() { ["partnerId"] = ["Partner neexistuje."] });
            var date = input.Date ?? GoodsLists.Today();
            var gl = new GoodsList
            {
                CompanyId = companyId, Date = date, PartnerId = partner.Id, PartnerName = partner.Name,
                PeriodFrom = input.From, PeriodTo = input.To, Transport = GoodsLists.Clean(input.Transport), Note = GoodsLists.Clean(input.Note),
            };
            // Notes are gathered for the partner, the optional period and the optional explicit
            // ids, converted into lines priced at the list date, and then totalled by Recalculate.
            var notes = await GoodsLists.CollectAsync(db, partner.Id, input.From, input.To, input.DeliveryNoteIds);
            gl.Lines = await GoodsLists.LinesFromAsync(db, notes, date);
            GoodsLists.Recalculate(gl);
            db.GoodsLists.Add(gl);
            await GoodsLists.SaveNumberedAsync(db, gl, date.Year);
            return Results.Created($"/api/goods-lists/{gl.Id}", GoodsLists.ToDto(gl));
        }).Produces<GoodsListDto>(201);

        // Ručné pridanie výdajok do (otvorenej) súpisky.
        g.MapPost("/{id:guid}/delivery-notes", async (Guid id, GoodsListAddDeliveryNotesInput? input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var gl = await GoodsLists.LoadAsync(db, id, tracked: true);
            GoodsLists.EnsureOpen(gl);
            // Every filter is optional because the whole body may be absent. Null values are
            // passed straight through to CollectAsync.
            var notes = await GoodsLists.CollectAsync(db, gl.PartnerId, input?.From, input?.To, input?.DeliveryNoteIds,
                gl.Id);
            // New lines continue after the highest existing line number rather than the count.
            // Existing numbers 1, 2 and 5 give a start of 6, and an empty list starts at 1.
            var lineNo = gl.Lines.Count == 0 ? 1 : gl.Lines.Max(l => l.LineNo) + 1;
            foreach (var l in await GoodsLists.LinesFromAsync(db, notes, gl.Date, lineNo))
            {
                // Each new line is added both to the loaded collection, so Recalculate sees it,
                // and to the context, so it is inserted.
                l.GoodsListId = gl.Id;
                gl.Lines.Add(l);
                db.GoodsListLines.Add(l);
            }
            GoodsLists.Recalculate(gl);
            gl.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(GoodsLists.ToDto(gl));
        }).Produces<GoodsListDto>(200);

        g.MapPost("/{id:guid}/invoice", async (Guid id, GoodsListInvoiceInput? input, AppDbContext db, ICompanyContext cc, DocumentService svc) =>
        {
            cc.RequireCompany();
            var gl = await GoodsLists.LoadAsync(db, id, tracked: true);
            GoodsLists.EnsureOpen(gl);
            if (gl.Lines.Count == 0)
                throw ApiException.BadRequest($"Súpiska {gl.Number} nemá žiadny riadok – nie je čo fakturovať.", "goods_list_empty");

            var issue = input?.IssueDate ?? GoodsLists.Today();
            // The due date is checked only when one is supplied. Without one, the value passed on
            // to InvoiceInput is null.
            if (input?.DueDate is { } due && due < issue)
                throw ApiException.Validation(new() { ["dueDate"] = ["Splatnosť nemôže byť pred dátumom vystavenia."] });

            // Invoice creation, optional issuing and the updates to the list and notes share one
            // transaction. If anything throws before CommitAsync, disposal rolls all of it back.
            await using var trn = await db.Database.BeginTransactionAsync();
            var invoice = await svc.CreateAsync(GoodsLists.InvoiceInput(gl, await VatRates.AllAsync(db), issue, input?.DueDate));
            if (input?.Issue == true)
                invoice = await svc.IssueAsync(invoice);

            gl.Status = GoodsListStatus.Invoiced;
            gl.InvoiceId = invoice.Id;
            gl.InvoiceNumber = invoice.Number;
            gl.UpdatedAt = DateTime.UtcNow;
            // Lines without a delivery note are skipped, and Distinct leaves one id per note even
            // when a note contributed several lines.
            var noteIds = gl.Lines.Where(l => l.DeliveryNoteId != null).Select(l => l.DeliveryNoteId!.Value).Distinct().ToList();
            if (noteIds.Count > 0)
            {
                // Only notes not yet converted are stamped, so a note already linked to another
                // document keeps that link.
                var notes = await db.Documents.Where(d => noteIds.Contains(d.Id) && d.ConvertedToId == null).ToListAsync();
                foreach (var n in notes)
                {
                    n.ConvertedToId = invoice.Id;
                    n.ConvertedToNumber = invoice.Number;
                    n.UpdatedAt = DateTime.UtcNow;
                }
            }
            await db.SaveChangesAsync();
            await trn.CommitAsync();
            // The Location header points to the new invoice document, while the body is the
            // updated goods list.
            return Results.Created($"/api/documents/{invoice.Id}", GoodsLists.ToDto(gl));
        }).Produces<GoodsListDto>(201);

        g.MapPost("/{id:guid}/reopen", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var gl = await GoodsLists.LoadAsync(db, id, tracked: true);
            if (gl.Status != GoodsListStatus.Invoiced)
                throw ApiException.Conflict($"Súpiska {gl.Number} je otvorená.", "goods_list_open");

            // S nestornovanou faktúrou neotvárame – najprv ju treba stornovať/zmazať.
            Document? invoice = gl.InvoiceId is { } iid
                ? await db.Documents.AsNoTracking().FirstOrDefaultAsync(d => d.Id == iid)
                : null;
            if (invoice != null && invoice.Status != DocumentStatus.Cancelled)
                throw ApiException.Conflict(
                    $"Súpiska {gl.Number} je vyfakturovaná faktúrou {invoice.Number} – najprv faktúru stornujte alebo zmažte (rozpracovanú).",
                    "goods_list_invoiced");

            if (invoice != null)
            {
                // Delivery notes stamped with the cancelled invoice are released, so they can be
                // picked up again. The type filter leaves other documents converted to it
                // untouched.
                var notes = await db.Documents
                    .Where(d => d.ConvertedToId == invoice.Id && d.Type == DocumentType.DeliveryNote).ToListAsync();
                foreach (var n in notes)
                {
                    n.ConvertedToId = null;
                    n.ConvertedToNumber = null;
                    n.UpdatedAt = DateTime.UtcNow;
                }
            }

            gl.Status = GoodsListStatus.Open;
            gl.InvoiceId = null;
            gl.InvoiceNumber = null;
            gl.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(GoodsLists.ToDto(gl));
        }).Produces<GoodsListDto>(200);

        g.MapGet("/{id:guid}/pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var gl = await GoodsLists.LoadAsync(db, id, tracked: false);
            var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
            // The partner may be null here and is passed to Render as is.
            var partner = await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == gl.PartnerId);
            var bytes = GoodsListPdf.Render(gl, company, partner);
            // Slashes in the number are replaced so the file name stays a single path segment, for
            // example a number such as "A/1" becomes "supiska-A-1.pdf".
            return Results.File(bytes, "application/pdf", $"supiska-{gl.Number.Replace('/', '-')}.pdf");
        }).Produces<Stream>(200, "application/pdf");
    }
}
