/*
 * Serves the complaint endpoints under the company-scoped route group: a paged list, work-queue
 * counts, create, read, update, delete, status changes, a PDF report and issuing a credit note
 * from the invoice that sold the goods. Every handler first calls RequireCompany on the company
 * context. The static Complaints helper does the filtering, sorting, validation, input mapping,
 * numbering and DTO mapping. Create, and any update that moves the receipt date into another year,
 * goes through SaveNumberedAsync, so the complaint number follows the receipt year. Issuing a
 * credit note converts the source invoice and links it back to the complaint inside one database
 * transaction.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public sealed class ComplaintModule : IEndpointModule
{
    public string Prefix => "/complaints";
    public string? PermissionModule => "fakturacia";

    public void Map(RouteGroupBuilder secured)
    {
        // Every route below is relative to Prefix inside the group passed in by the caller.
        var g = secured.MapGroup(Prefix);
        g.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var q = ListQuery.From(req);
            var query = Complaints.Filter(db.Complaints.AsNoTracking(), req);
            // The total is counted on the filtered query before sorting and paging, so it reports
            // every match and not just the current page.
            var total = await query.CountAsync();
            // Only the exact lowercase value "desc" sorts descending; any other direction value
            // sorts ascending.
            var items = await Complaints.Sort(query, q.Sort, q.Dir == "desc").Skip(q.Skip).Take(q.Take)
                .ToListAsync();
            return Results.Ok(new Paged<ComplaintDto>(items.Select(Complaints.ToDto).ToList(), total, q.Page, q.Take));
        }).Produces<Paged<ComplaintDto>>();

        // Tiles for the work queue: open complaints, overdue ones and those with a deadline within a week.
        g.MapGet("/summary", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var today = Complaints.Today();
            var soon = today.AddDays(7);
            // Only the deadlines of complaints that are neither resolved nor rejected are loaded,
            // and the three counts are then taken in memory from that one list.
            var open = await db.Complaints.AsNoTracking()
                .Where(x => x.Status != ComplaintStatus.Resolved
                    && x.Status != ComplaintStatus.Rejected)
                .Select(x => x.DeadlineAt)
                .ToListAsync();
            // Overdue means a deadline strictly before today. Due soon runs from today through
            // today plus seven days, both ends included. For example, with today on the 10th,
            // deadlines on the 10th and 17th count as due soon, one on the 18th does not, and one
            // on the 9th counts as overdue.
            return Results.Ok(new ComplaintSummaryDto(open.Count,
                open.Count(d => d < today),
                open.Count(d => d >= today && d <= soon)));
        }).Produces<ComplaintSummaryDto>();

        g.MapGet("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            return Results.Ok(Complaints.ToDto(await db.Complaints.AsNoTracking().FirstOrDefaultAsync(c => c.Id == id)
                ?? throw ApiException.NotFound("Reklamácia")));
        }).Produces<ComplaintDto>();

        g.MapPost("", async (ComplaintInput input, AppDbContext db, ICompanyContext cc) =>
        {
            // The company id from the context is stamped on the new complaint before the input is
            // applied.
            var companyId = cc.RequireCompany();
            Complaints.Validate(input);
            var complaint = new Complaint { CompanyId = companyId };
            await Complaints.ApplyAsync(db, complaint, input);
            // The entity is added before numbering, and the year passed in is the receipt year
            // that ApplyAsync has just set from the input.
            db.Complaints.Add(complaint);
            await Complaints.SaveNumberedAsync(db, complaint, complaint.ReceivedAt.Year);
            return Results.Created($"/api/complaints/{complaint.Id}", Complaints.ToDto(complaint));
        }).Produces<ComplaintDto>(201);

        g.MapPut("/{id:guid}", async (Guid id, ComplaintInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            Complaints.Validate(input);
            // The complaint is loaded with tracking so that the changes made by ApplyAsync are
            // persisted by the save below.
            var complaint = await db.Complaints.FirstOrDefaultAsync(c => c.Id == id)
                ?? throw ApiException.NotFound("Reklamácia");
            await Complaints.ApplyAsync(db, complaint, input);
            // The number carries the year of the receipt date: renumber when that year's run differs.
            if (complaint.Year != complaint.ReceivedAt.Year)
                await Complaints.SaveNumberedAsync(db, complaint, complaint.ReceivedAt.Year);
            else
                await db.SaveChangesAsync();
            return Results.Ok(Complaints.ToDto(complaint));
        }).Produces<ComplaintDto>();

        g.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var complaint = await db.Complaints.FirstOrDefaultAsync(c => c.Id == id)
                ?? throw ApiException.NotFound("Reklamácia");
            // While an issued dobropis still exists, it has to be deleted first.
            if (complaint.CreditNoteId is { } crn &&
                await db.Documents.AnyAsync(d => d.Id == crn))
            {
                throw ApiException.Conflict(
                    $"K reklamácii {complaint.Number} je vystavený dobropis {complaint.CreditNoteNumber} – najprv zmažte dobropis.",
                    "complaint_has_credit_note");
            }
            db.Complaints.Remove(complaint);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(204);

        g.MapPost("/{id:guid}/status", async (Guid id, ComplaintStatusInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var complaint = await db.Complaints.FirstOrDefaultAsync(c => c.Id == id)
                ?? throw ApiException.NotFound("Reklamácia");
            // A note given with the status change is trimmed and appended on a new line, and a
            // blank one is ignored. For example, an existing note "A" and the input " B " give
            // "A\nB".
            Complaints.ApplyStatus(complaint, input.Status, input.Resolution, input.ResolvedAt);
            if (!string.IsNullOrWhiteSpace(input.Note))
                complaint.Note = string.IsNullOrWhiteSpace(complaint.Note)
                    ? input.Note.Trim()
                    : complaint.Note + "\n" + input.Note.Trim();
            await db.SaveChangesAsync();
            return Results.Ok(Complaints.ToDto(complaint));
        }).Produces<ComplaintDto>();

        // The complaint report as PDF. Read-only, no document record.
        g.MapGet("/{id:guid}/protocol.pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var c = await db.Complaints.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id)
                ?? throw ApiException.NotFound("Reklamácia");
            // A missing company record also gives a not-found response.
            var company = await db.Companies.FindAsync(companyId)
                ?? throw ApiException.NotFound("Firma");
            // The partner, stock item and source document are looked up only when their ids are
            // set. Anything unset or missing reaches the renderer as null.
            var partner = c.PartnerId is { } pid
                ? await db.Partners.AsNoTracking().FirstOrDefaultAsync(p => p.Id == pid) : null;
            var card = c.StockItemId is { } sid
                ? await db.StockItems.AsNoTracking().FirstOrDefaultAsync(s => s.Id == sid) : null;
            var doc = c.SourceDocumentId is { } did
                ? await db.Documents.AsNoTracking().FirstOrDefaultAsync(d => d.Id == did) : null;
            var bytes = ComplaintProtocolPdf.Render(c, company, partner, card, doc);
            // FileSafe is applied to the complaint number before it is used in the download file
            // name.
            return Results.File(bytes, "application/pdf", $"reklamacia-{Complaints.FileSafe(c.Number)}.pdf");
        });

        g.MapPost("/{id:guid}/credit-note", async (Guid id, AppDbContext db, ICompanyContext cc,
            DocumentService docs) =>
        {
            var companyId = cc.RequireCompany();

            var c = await db.Complaints.FirstOrDefaultAsync(x => x.Id == id)
                ?? throw ApiException.NotFound("Reklamácia");
            // This is the same existence check as in delete, so once an earlier credit note has
            // been deleted a new one can be issued and the link is overwritten.
            if (c.CreditNoteId is { } crn && await db.Documents.AnyAsync(d => d.Id == crn))
                throw ApiException.Conflict(
                    $"K reklamácii {c.Number} je už vystavený dobropis {c.CreditNoteNumber}.",
                    "complaint_credit_note_exists");
            if (c.SourceDocumentId is not { } srcId)
                throw ApiException.Conflict(
                    $"Reklamácia {c.Number} nemá zdrojový doklad – dobropis sa vystavuje k odoslanej faktúre, ktorou bol tovar predaný.",
                    "complaint_without_source");

            // Items and payments are loaded with the source document so that the conversion works
            // from the complete invoice.
            var src = await db.Documents.Include(d => d.Items).Include(d => d.Payments)
                .FirstOrDefaultAsync(d => d.Id == srcId)
                ?? throw ApiException.Conflict(
                    $"Zdrojový doklad {c.SourceDocumentNumber} reklamácie {c.Number} už neexistuje.",
                    "complaint_source_missing");

            // Only issued invoices qualify; any other type of source document is rejected with a
            // conflict.
            if (src.Type != DocumentType.IssuedInvoice)
                throw ApiException.Conflict(
                    $"Dobropis možno vystaviť len k odoslanej faktúre; zdrojový doklad {src.Number} je {DocumentService.TypeName(src.Type).ToLowerInvariant()}. Vrátenie peňazí z pokladničného dokladu riešte výdavkovým pokladničným dokladom.",
                    "complaint_source_not_invoice");

            // The credit note is created by the standard document conversion.
            await using var transaction = await db.Database.BeginTransactionAsync();
            // The transaction covers the conversion and the complaint update below. If a later
            // step fails, disposing the uncommitted transaction rolls back the new document as
            // well.
            var credit = await DocumentEndpoints.ConvertAsync(db, docs, src, DocumentType.IssuedCreditNote);
            // The reference to the complaint is appended to the note carried over by the
            // conversion rather than replacing it.
            credit.Note = string.IsNullOrWhiteSpace(credit.Note) ? $"Dobropis k reklamácii {c.Number}"
                : $"{credit.Note}\nDobropis k reklamácii {c.Number}";

            c.CreditNoteId = credit.Id;
            c.CreditNoteNumber = credit.Number;
            // The dobropis settles a complaint that is still pending: it becomes resolved,
            // with a refund as the resolution unless one was already set.
            if (c.Status is ComplaintStatus.Received or ComplaintStatus.InProgress)
            {
                c.Status = ComplaintStatus.Resolved;
                // A resolution already set on the complaint is kept. Complaints that are already
                // resolved or rejected keep their status and get only the credit-note link.
                c.Resolution ??= ComplaintResolution.Refund;
            }
            await db.SaveChangesAsync();
            await transaction.CommitAsync();
            // The Location header points to the new document, while the response body is the
            // updated complaint.
            return Results.Created($"/api/documents/{credit.Id}", Complaints.ToDto(c));
        }).Produces<ComplaintDto>(201);
    }
}
