/*
 * Exposes the job-order HTTP endpoints for listing, dashboard summary, detail, create, edit,
 * delete, status change, invoicing and two PDF printouts. Every handler first calls RequireCompany
 * and then leaves loading, validation, line building, numbering and DTO mapping to the JobOrders
 * helper. Edit, delete and invoicing first go through EnsureNotInvoicedAsync, so an order whose
 * invoice still stands cannot be changed. Invoicing runs in one database transaction. In it
 * DocumentService creates the invoice and may issue it, the order is linked to it, and an order
 * that is still open is marked Completed.
 */
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;

using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Zákaznícky servis – zákazkové listy a ich fakturácia. Zákazka sa sleduje v zozname
/// (stav, termín) a faktúra ide z nej na jeden klik. Po fakturácii sú riadky iba na
/// čítanie – faktúra je účtovný doklad, nemení sa.
/// </summary>
public sealed class JobOrderModule : IEndpointModule
{
    public string Prefix => "/job-orders";
    public string? PermissionModule => "fakturacia";

    public void Map(RouteGroupBuilder secured)
    {
        // All routes below are relative to Prefix inside the secured group the caller passes in.
        var g = secured.MapGroup(Prefix);

        g.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
            {
                cc.RequireCompany();
                var t = ListQuery.From(req);
                // The total is counted on the filtered query before sorting and paging, so it
                // covers every match and not just the current page.
                var query = JobOrders.Filter(db.JobOrders.AsNoTracking(), req);
                var total = await query.CountAsync();
                // Sorting is descending only when Dir is exactly "desc". Invoiced is worked out
                // per row in the same query: a set InvoiceId counts only if it points at a
                // document that is not Cancelled, so cancelling the invoice makes the order
                // editable again.
                var rows = await JobOrders.Sort(query, t.Sort, t.Dir == "desc")
                    .Skip(t.Skip).Take(t.Take)
                    .Select(x => new
                    {
                        Order = x,
                        Count = x.Lines.Count,
                        Invoiced = x.InvoiceId != null
                            && db.Documents.Any(d => d.Id == x.InvoiceId
                                && d.Status != DocumentStatus.Cancelled),
                    })
                    .ToListAsync();
                // The list DTO leaves out the lines (false) but still carries their count from the
                // projection.
                return Results.Ok(new Paged<JobOrderDto>(
                    rows.Select(x => JobOrders.ToDto(x.Order, false, x.Invoiced,
                        lineCount: x.Count)).ToList(),
                    total, t.Page, t.Take));
            })
            .Produces<Paged<JobOrderDto>>();

        // Otvorené zákazky a blížiace sa / zmeškané splnenie: podklad pre dashboardový
        // súhrn – žiadny pevný dátum, vždy od aktuálneho dňa.
        g.MapGet("/summary", async (AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // The window starts at the current day: if today is the 10th, soon is the 17th. An
            // open order promised on the 9th is overdue, one promised from the 10th to the 17th is
            // due soon, and one promised on the 18th counts only in the open total.
            var today = JobOrders.Today();
            var soon = today.AddDays(7);
            // Only PromisedAt of the three open statuses is fetched, and the three counts are then
            // taken in memory from that one list.
            var open = await db.JobOrders.AsNoTracking()
                .Where(x => x.Status == JobOrderStatus.Received || x.Status == JobOrderStatus.WaitingForPart
                    || x.Status == JobOrderStatus.InProgress)
                .Select(x => x.PromisedAt)
                .ToListAsync();
            return Results.Ok(new JobOrderSummaryDto(
                open.Count,
                open.Count(d => d < today),
                open.Count(d => d >= today && d <= soon)));
        })
        .Produces<JobOrderSummaryDto>();

        g.MapGet("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var order = await JobOrders.LoadAsync(db, id, update: false);
            // The detail DTO includes the lines, and its invoiced flag comes from a separate
            // IsInvoicedAsync check.
            return Results.Ok(JobOrders.ToDto(order, true, await JobOrders.IsInvoicedAsync(db, order)));
        })
        .Produces<JobOrderDto>();

        g.MapPost("", async (JobOrderInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            // Input is validated before any entity is built or tracked.
            JobOrders.Validate(input);
            var order = new JobOrder { CompanyId = companyId };
            await JobOrders.ApplyAsync(db, order, input);
            db.JobOrders.Add(order);
            // SaveNumberedAsync assigns the number within the year of ReceivedAt and saves the
            // order. A new order has no invoice, hence false in the response.
            await JobOrders.SaveNumberedAsync(db, order, input.ReceivedAt.Year);
            return Results.Created($"/api/job-orders/{order.Id}",
                JobOrders.ToDto(order, true, false));
        })
        .Produces<JobOrderDto>(StatusCodes.Status201Created);

        g.MapPut("/{id:guid}", async (Guid id, JobOrderInput input, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            JobOrders.Validate(input);
            var order = await JobOrders.LoadAsync(db, id, update: true);
            await JobOrders.EnsureNotInvoicedAsync(db, order);
            // Lines are replaced, not merged: the old ones are removed, then ApplyAsync rebuilds
            // them from the input. This must come after the invoice check.
            db.JobOrderLines.RemoveRange(order.Lines);
            await JobOrders.ApplyAsync(db, order, input);
            order.UpdatedAt = DateTime.UtcNow;
            // When the received year changes, the order is renumbered in that year's series;
            // otherwise a plain save keeps its number.
            if (order.Year != input.ReceivedAt.Year)
                await JobOrders.SaveNumberedAsync(db, order, input.ReceivedAt.Year);
            else
                await db.SaveChangesAsync();
            return Results.Ok(JobOrders.ToDto(order, true, false));
        })
        .Produces<JobOrderDto>();

        g.MapDelete("/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var order = await JobOrders.LoadAsync(db, id, update: true);
            await JobOrders.EnsureNotInvoicedAsync(db, order);
            db.JobOrders.Remove(order);
            await db.SaveChangesAsync();
            return Results.NoContent();
        })
        .Produces(StatusCodes.Status204NoContent);

        // Prevádzkový stav zákazky – sleduje sa v zozname; výsledok opravy a poznámka
        // sa pri zmene stavu doplnia.
        g.MapPost("/{id:guid}/status", async (Guid id, JobOrderStatusInput input,
            AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var order = await JobOrders.LoadAsync(db, id, update: true);
            // The length is checked after trimming; a null resolution counts as length 0.
            if ((input.Resolution?.Trim().Length ?? 0) > JobOrders.MaxResolutionLength)
                throw ApiException.Validation(new Dictionary<string, string[]>
                {
                    ["resolution"] = [$"Výsledok opravy má najviac {JobOrders.MaxResolutionLength} znakov."],
                });
            var invoiced = await JobOrders.IsInvoicedAsync(db, order);
            // Date is used as the completion date only for Completed and as the issue date only
            // for Issued; other statuses get nulls. The invoiced state is passed through so
            // ApplyStatus can take it into account.
            JobOrders.ApplyStatus(order, input.Status,
                input.Status == JobOrderStatus.Completed ? input.Date : null,
                input.Status == JobOrderStatus.Issued ? input.Date : null,
                invoiced);
            // A blank resolution keeps the stored one. A note is appended on a new line rather
            // than replacing the old one, e.g. "A" plus "B" gives "A\nB".
            if (!string.IsNullOrWhiteSpace(input.Resolution))
                order.Resolution = input.Resolution.Trim();
            if (!string.IsNullOrWhiteSpace(input.Note))
                order.Note = string.IsNullOrWhiteSpace(order.Note)
                    ? input.Note.Trim()
                    : order.Note + "\n" + input.Note.Trim();
            order.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return Results.Ok(JobOrders.ToDto(order, true, invoiced));
        })
        .Produces<JobOrderDto>();

        // Zákazkový list → faktúra (účtovný doklad) na jeden klik; HTTP 201 s odkazom na faktúru.
        g.MapPost("/{id:guid}/invoice", async (Guid id, JobOrderInvoiceInput? input,
            AppDbContext db, ICompanyContext cc, DocumentService svc) =>
        {
            cc.RequireCompany();
            var order = await JobOrders.LoadAsync(db, id, update: true);
            await JobOrders.EnsureNotInvoicedAsync(db, order);
            // The checks run in order: already invoiced, then cancelled (conflict), then no lines
            // (bad request).
            if (order.Status == JobOrderStatus.Cancelled)
                throw ApiException.Conflict("Zákazka " + order.Number + " je zrušená – nie je čo fakturovať.",
                    "job_order_cancelled");
            if (order.Lines.Count == 0)
                throw ApiException.BadRequest("Zákazka " + order.Number
                    + " nemá žiadny riadok prác ani dielov – nie je čo fakturovať.", "job_order_empty");
            // The issue date defaults to today. A due date equal to the issue date passes; only an
            // earlier one is rejected.
            var issueDate = input?.IssueDate ?? JobOrders.Today();
            if (input?.DueDate is { } dueDate && dueDate < issueDate)
                throw ApiException.Validation(new Dictionary<string, string[]>
                {
                    ["dueDate"] = ["Splatnosť nemôže byť pred dátumom vystavenia."],
                });
            // Creating the invoice, optionally issuing it and linking it to the order commit
            // together. If anything throws before CommitAsync, the transaction is disposed without
            // being committed.
            await using var tx = await db.Database.BeginTransactionAsync();
            var invoice = await svc.CreateAsync(JobOrders.InvoiceInput(order,
                await VatRates.AllAsync(db), issueDate, input?.DueDate));
            // The invoice is issued only when Issue is explicitly true; null input or false leaves
            // it as created.
            if (input?.Issue == true)
                invoice = await svc.IssueAsync(invoice);
            order.InvoiceId = invoice.Id;
            order.InvoiceNumber = invoice.Number;
            // An open order is completed on the issue date, but never before ReceivedAt: if it was
            // received on the 12th and the invoice is dated the 10th, it completes on the 12th.
            // Other statuses are left as they are.
            if (JobOrders.IsOpen(order.Status))
                JobOrders.ApplyStatus(order, JobOrderStatus.Completed,
                    issueDate < order.ReceivedAt ? order.ReceivedAt : issueDate, null, false);
            order.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            await tx.CommitAsync();
            // The Location header points at the new invoice document, while the body is the
            // updated order.
            return Results.Created($"/api/documents/{invoice.Id}", JobOrders.ToDto(order, true, true));
        })
        .Produces<JobOrderDto>(StatusCodes.Status201Created);

        g.MapGet("/{id:guid}/order.pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var order = await JobOrders.LoadAsync(db, id, update: false);
            // The company comes from the current company id. A partner that is not found stays
            // null and is passed to the renderer as is.
            var company = await db.Companies.FindAsync(companyId)
                ?? throw ApiException.NotFound("Firma");
            var partner = await db.Partners.AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == order.PartnerId);
            var pdf = JobOrderPdf.RenderOrder(order, company, partner);
            // The order number goes through FileSafe before it is used in the download file name.
            return Results.File(pdf, "application/pdf",
                "zakazkovy-list-" + JobOrders.FileSafe(order.Number) + ".pdf");
        })
        .Produces<Stream>(contentType: "application/pdf");

        // Likvidačný list – tlačovka vyplnená dátami zákazky.
        g.MapGet("/{id:guid}/settlement.pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var order = await JobOrders.LoadAsync(db, id, update: false);
            var company = await db.Companies.FindAsync(companyId)
                ?? throw ApiException.NotFound("Firma");
            var partner = await db.Partners.AsNoTracking()
                .FirstOrDefaultAsync(p => p.Id == order.PartnerId);
            // Loading is the same as for order.pdf; only the renderer and the file name prefix
            // differ.
            var pdf = JobOrderPdf.RenderSettlement(order, company, partner);
            return Results.File(pdf, "application/pdf",
                "likvidacny-list-" + JobOrders.FileSafe(order.Number) + ".pdf");
        })
        .Produces<Stream>(contentType: "application/pdf");
    }
}
