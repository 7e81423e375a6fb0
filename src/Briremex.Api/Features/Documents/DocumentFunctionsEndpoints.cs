// Endpoints pro akce na dokumentech (uhrazení hotově/na BÚ, hromadné operace, kopie,
// storno platby).

using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

/// <summary>
/// Groups the document action endpoints; each handler delegates the work to DocumentFunctions and
/// builds the response DTOs only after the action has run.
/// </summary>
public static class DocumentFunctionsEndpoints
{
    /// <summary>
    /// Routes are registered relative to the group passed in, under a nested "/documents" segment.
    /// </summary>
    public static void MapDocumentFunctions(this RouteGroupBuilder g)
    {
        var group = g.MapGroup("/documents");

        // POST /api/documents/{id}/pay-by-cash
        group.MapPost("/{id:guid}/pay-by-cash", async (Guid id, PayByCashInput input, AppDbContext db, DocumentService svc) =>
        {
            // The loaded invoice is passed into the payment call and reused for the response DTO
            // below.
            var invoice = await DocumentFunctions.LoadAsync(db, id);
            var receipt = await DocumentFunctions.PayByCashAsync(db, svc, invoice, input);

            // The Location header points at the newly created receipt, not at the paid invoice.
            var location = $"/api/documents/{receipt.Id}";
            var receiptDto = await DocumentFunctions.FullDtoAsync(db, receipt);
            // The invoice DTO is built after the payment call, so the response carries the
            // invoice's state after payment alongside the receipt.
            var invoiceDto = await DocumentFunctions.FullDtoAsync(db, invoice);
            return Results.Created(location, new PayByCashResult(receiptDto, invoiceDto));
        }).Produces<PayByCashResult>(201);

        // POST /api/documents/{id}/pay-by-bank-line
        group.MapPost("/{id:guid}/pay-by-bank-line", async (Guid id, PayByBankLineInput input, AppDbContext db, DocumentService svc, ICompanyContext cc) =>
        {
            // The company id is resolved before anything is loaded and is passed through to the
            // bank-line payment.
            var companyId = cc.RequireCompany();
            var invoice = await DocumentFunctions.LoadAsync(db, id);
            // The created-statement flag returned by the payment call is forwarded unchanged in
            // the result.
            var (statement, line, newStatementCreated) =
                await DocumentFunctions.PayByBankLineAsync(db, svc, invoice, input, companyId);

            // Location targets the bank statement that holds the new line, because the invoice
            // itself is not the created resource.
            var location = $"/api/bank/statements/{statement.Id}";
            var invoiceDto = await DocumentFunctions.FullDtoAsync(db, invoice);
            return Results.Created(location,
                new PayByBankLineResult(statement.Id, statement.Number, statement.StatementDate,
                    line.Id, line.LineNo, line.Amount, newStatementCreated, invoiceDto));
        }).Produces<PayByBankLineResult>(201);

        // POST /api/documents/bulk-post
        group.MapPost("/bulk-post", async (BulkIdsInput input, AppDbContext db, DocumentService svc) =>
        {
            // The id list is handed over exactly as sent, with no deduplication or filtering in
            // this handler.
            var result = await DocumentFunctions.BulkPostAsync(db, svc, input.Ids);
            return Results.Ok(result);
        }).Produces<BulkPostResult>();

        // POST /api/documents/stock-movements
        group.MapPost("/stock-movements", async (BulkIdsInput input, AppDbContext db, DocumentService svc, ICompanyContext cc) =>
        {
            // Unlike bulk posting, stock movement creation also needs the current company id.
            var result = await DocumentFunctions.CreateStockMovementsAsync(db, svc, input.Ids, cc.RequireCompany());
            return Results.Ok(result);
        }).Produces<BulkStockMovementResult>();

        // POST /api/documents/copy-last
        group.MapPost("/copy-last", async (CopyLastInput input, AppDbContext db, DocumentService svc) =>
        {
            // There is no source id here: the document to copy is chosen by type and series code
            // alone.
            var copy = await DocumentFunctions.CopyLastAsync(db, svc, input.Type, input.SeriesCode);

            var location = $"/api/documents/{copy.Id}";
            var dto = await DocumentFunctions.FullDtoAsync(db, copy);
            return Results.Created(location, dto);
        }).Produces<DocumentDto>(201);

        // POST /api/documents/{id}/copy-for-partners
        group.MapPost("/{id:guid}/copy-for-partners", async (Guid id, CopyForPartnersInput input, AppDbContext db, DocumentService svc) =>
        {
            var source = await DocumentFunctions.LoadAsync(db, id);
            var result = await DocumentFunctions.CopyForPartnersAsync(db, svc, source, input);
            return Results.Ok(result);
        }).Produces<CopyForPartnersResult>();

        // DELETE /api/documents/{id}/payments/{paymentId}
        group.MapDelete("/{id:guid}/payments/{paymentId:guid}",
            async (Guid id, Guid paymentId, HttpRequest req, AppDbContext db, DocumentService svc) =>
            {
                var dateRaw = (string?)req.Query["date"];
                // The optional "date" query value falls back to the server's local date when it is
                // missing or cannot be parsed, so "?date=abc" uses today.
                var date = DateOnly.TryParse(dateRaw, out var d) ? d : DateOnly.FromDateTime(DateTime.Today);

                var doc = await DocumentFunctions.LoadAsync(db, id);
                await DocumentFunctions.ReversePaymentAsync(db, svc, doc, paymentId, date);

                // The document is turned into a DTO only after the reversal call, so the response
                // shows its state without the reversed payment.
                return Results.Ok(await DocumentFunctions.FullDtoAsync(db, doc));
            }).Produces<DocumentDto>();
    }
}
