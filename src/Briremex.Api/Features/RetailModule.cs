/*
 * Maps the retail sale endpoints into a sub-group under the prefix of the route group passed to
 * Map. Each handler first calls ICompanyContext.RequireCompany. It then queries RetailSales,
 * Documents, Companies and CashRegisters through AppDbContext. Item search, selling, DTO
 * conversion and daily totals are delegated to the Retail helpers. A sale is created through
 * Retail.SellAsync with the DocumentService. Its linked document, if any, is later loaded to
 * render the PDF receipt.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Modul "Tržba / benzinka".</summary>
public sealed class RetailModule : IEndpointModule
{
    public string Prefix => "/retail";
    public string PermissionModule => "fakturacia";

    public void Map(RouteGroupBuilder secured)
    {
        var g = secured.MapGroup(Prefix);

        g.MapGet("/items", async (string? search, Guid? partnerId, int? take,
                AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            return Results.Ok(await Retail.SearchItemsAsync(db, companyId, search, partnerId, take));
        })
         .Produces<List<RetailItemDto>>();

        // Predvolene sú predajky iba pre dnešný deň a tým pádom aj počet v Paged odráža
        // daný dátum.
        g.MapGet("/sales", async (HttpRequest req, DateOnly? date, Guid? cashRegisterId,
                AppDbContext db, ICompanyContext cc) =>
        {
            // The returned company id is unused by this query, but the call still runs before any
            // data access.
            cc.RequireCompany();
            var q = ListQuery.From(req);

            // Without a date the list covers only Retail.Today(). A cash register filter narrows
            // it further.
            var day = date ?? Retail.Today();
            var query = db.RetailSales.AsNoTracking().Where(x => x.Date == day);
            if (cashRegisterId is { } rid) query = query.Where(x => x.CashRegisterId == rid);

            // The count is taken before paging, so Paged reports the whole day. For example, 57
            // sales with Take 20 on page 2 return rows 21 to 40 with a total of 57.
            var total = await query.CountAsync();
            // Newest SoldAt comes first, and sales with equal times are ordered by Number
            // descending.
            var rows = await query.OrderByDescending(x => x.SoldAt)
                .ThenByDescending(x => x.Number)
                .Skip(q.Skip).Take(q.Take)
                .ToListAsync();
            // The list passes false to ToDtosAsync, while both single-sale endpoints pass true.
            return Results.Ok(new Paged<RetailSaleDto>(await Retail.ToDtosAsync(db, rows, false), total, q.Page, q.Take));
        })
         .Produces<Paged<RetailSaleDto>>();

        g.MapGet("/sales/{id:guid}", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var s = await db.RetailSales.AsNoTracking().FirstOrDefaultAsync(s => s.Id == id)
                    ?? throw ApiException.NotFound("Predajka");
            // The single sale is wrapped in an array, and the only element is taken back out.
            return Results.Ok((await Retail.ToDtosAsync(db, [s], true))[0]);
        })
         .Produces<RetailSaleDto>();

        g.MapPost("/sales", async (RetailSaleInput input, AppDbContext db, ICompanyContext cc,
                DocumentService svc) =>
        {
            var companyId = cc.RequireCompany();
            var (sale, warning) = await Retail.SellAsync(db, svc, cc, companyId, input);
            // The posting warning from SellAsync is set on the DTO with a with-expression.
            var dto = (await Retail.ToDtosAsync(db, [sale], true))[0] with { PostingWarning = warning };
            // The Location header points to /api/retail/sales/{id}.
            return Results.Created($"/api/retail/sales/{sale.Id}", dto);
        })
         .Produces<RetailSaleDto>(StatusCodes.Status201Created);

        g.MapGet("/sales/{id:guid}/pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var companyId = cc.RequireCompany();
            var s = await db.RetailSales.AsNoTracking().FirstOrDefaultAsync(s => s.Id == id)
                    ?? throw ApiException.NotFound("Predajka");
            var company = await db.Companies.FindAsync(companyId) ?? throw ApiException.NotFound("Firma");
            Document? doc = null;
            // The document and its items load only when the sale has a DocumentId. Otherwise
            // Render receives null, and the cash register may also be null.
            if (s.DocumentId is { } did)
                doc = await db.Documents.AsNoTracking().Include(d => d.Items).FirstOrDefaultAsync(d => d.Id == did);
            var cr = await db.CashRegisters.AsNoTracking().FirstOrDefaultAsync(r => r.Id == s.CashRegisterId);

            var bytes = RetailReceiptPdf.Render(s, doc, company, cr);
            // Slashes in the sale number become dashes in the file name, so "R/15" gives
            // "predajka-R-15.pdf".
            return Results.File(bytes, "application/pdf", $"predajka-{s.Number.Replace('/', '-')}.pdf");
        })
         .Produces<Stream>(contentType: "application/pdf");

        g.MapGet("/daily-summary", async (DateOnly? date, Guid? cashRegisterId, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            // A missing date defaults to today, and a null cashRegisterId is passed through
            // unchanged.
            return Results.Ok(await Retail.DailySummaryAsync(db, date ?? Retail.Today(), cashRegisterId));
        })
         .Produces<RetailDailySummaryDto>();
    }
}
