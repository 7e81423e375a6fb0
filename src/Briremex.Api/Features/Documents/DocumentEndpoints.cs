/*
 * Maps the HTTP routes under /documents. They cover a filtered, sorted and paged list, a detail
 * view, create and update, and actions that move a document through issuing, posting, unposting,
 * payments, cancelling, locking and deletion. They also cover the link view, conversion into a
 * follow-up document and PDF output. The routes that work on one document load it with Load, with
 * its items and payments, and most answer with Dto, which adds advance-deduction data depending on
 * whether the document is a proforma. State changes are mostly handed to DocumentService, while
 * ConvertAsync builds a DocumentInput from the source, creates the copy through the service and
 * links both documents before saving.
 */
using System.Security.Claims;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Briremex.Api.Features.Sync;
using Briremex.Api.Features.Vat;

namespace Briremex.Api.Features.Documents;

public static class DocumentEndpoints
{
    public static void MapDocuments(this RouteGroupBuilder g)
    {
        var group = g.MapGroup("/documents");

        // Lists documents for the current company context; each query-string filter is optional
        // and applied only when it parses.
        group.MapGet("", async (HttpRequest req, AppDbContext db, ICompanyContext cc) =>
        {
            var cid = cc.RequireCompany();
            var q = ListQuery.From(req);

            // Filter na typ je case-insensitive → preklad do enum hodnôt
            // robíme pred dotazom (EF nevie prepísať Enum.*).
            DocumentType? typeFilter = null;
            // A missing or unparseable value leaves the filter null, so the list is simply not
            // narrowed by it instead of returning an error.
            if (Enum.TryParse<DocumentType>((string?)req.Query["type"], true, out var tf)) typeFilter = tf;
            DocumentStatus? statusFilter = null;
            if (Enum.TryParse<DocumentStatus>((string?)req.Query["status"], true, out var sf)) statusFilter = sf;
            Guid? partnerFilter = null;
            if (Guid.TryParse((string?)req.Query["partnerId"], out var pf)) partnerFilter = pf;
            bool? openingFilter = null;
            if (bool.TryParse((string?)req.Query["opening"], out var of)) openingFilter = of;
            DateOnly? fromFilter = null, toFilter = null;
            // The from and to bounds are inclusive on IssueDate; either one may be given alone.
            if (DateOnly.TryParse((string?)req.Query["from"], out var df)) fromFilter = df;
            if (DateOnly.TryParse((string?)req.Query["to"], out var dt)) toFilter = dt;

            var query = db.Documents.AsQueryable();
            if (typeFilter is not null) query = query.Where(x => x.Type == typeFilter);
            if (statusFilter is not null)
            {
                // For proforma types the Paid and Issued filters are read from payment coverage
                // rather than the stored status, because a paid proforma stays Issued. With
                // TotalGross 100 and PaidAmount 100 it matches Paid; with PaidAmount 60 it matches
                // Issued. A proforma with TotalGross 0 never counts as paid, because of the > 0
                // guard. Without a proforma type in the query, the status is matched literally.
                var statusTypeOk = Enum.TryParse<DocumentType>((string?)req.Query["type"], true, out var forStatus) && DocumentService.IsProforma(forStatus);
                if (statusTypeOk && statusFilter is DocumentStatus.Paid)
                    query = query.Where(x => x.Status == DocumentStatus.Issued && x.TotalGross > 0 && x.PaidAmount >= x.TotalGross);
                // Vystavená nezaplatená = ešte sa nedá proformovať (uhradená už áno).
                else if (statusTypeOk && statusFilter is DocumentStatus.Issued)
                    query = query.Where(x => x.Status == DocumentStatus.Issued && !(x.TotalGross > 0 && x.PaidAmount >= x.TotalGross));
                else query = query.Where(x => x.Status == statusFilter);
            }
            if (partnerFilter is not null) query = query.Where(x => x.PartnerId == partnerFilter);
            if (openingFilter is not null) query = query.Where(x => x.IsOpeningItem == openingFilter);
            if (fromFilter is not null) query = query.Where(x => x.IssueDate >= fromFilter);
            if (toFilter is not null) query = query.Where(x => x.IssueDate <= toFilter);

            // The term is normalized by SearchText.Normalize and then matched as a substring of
            // SearchKey.
            if (!string.IsNullOrWhiteSpace(q.Search))
            {
                var s = SearchText.Normalize(q.Search);
                query = query.Where(x => x.SearchKey.Contains(s));
            }

            // Counted before sorting and paging, so the total covers every filtered row, not just
            // the returned page.
            var total = await query.CountAsync();
            // The sort key is compared lower-cased and the direction is descending only when Dir
            // equals "desc" in any case. Any unknown key, and also ("issuedate", true), falls to
            // the default: newest issue date first, then number descending.
            query = (q.Sort?.ToLower(), q.Dir.Equals("desc", StringComparison.OrdinalIgnoreCase)) switch
            {
                ("number", false) => query.OrderBy(x => x.Number),
                ("number", true) => query.OrderByDescending(x => x.Number),
                ("partner", false) => query.OrderBy(x => x.PartnerName),
                ("partner", true) => query.OrderByDescending(x => x.PartnerName),
                ("duedate", false) => query.OrderBy(x => x.DueDate),
                ("duedate", true) => query.OrderByDescending(x => x.DueDate),
                ("totalgross", false) => query.OrderBy(x => x.TotalGross),
                ("totalgross", true) => query.OrderByDescending(x => x.TotalGross),
                ("status", false) => query.OrderBy(x => x.Status),
                ("status", true) => query.OrderByDescending(x => x.Status),
                ("issuedate", false) => query.OrderBy(x => x.IssueDate).ThenBy(x => x.Number),
                _ => query.OrderByDescending(x => x.IssueDate).ThenByDescending(x => x.Number),
            };
            // Only the requested page is loaded; the deduction lookup below is limited to these
            // rows.
            var docs = await query.Skip(q.Skip).Take(q.Take).ToListAsync();
            // Odpočítané zálohy v zozname – jeden batchový dotaz na celú stránku, nie per-riadok.
            var proformas = docs.Where(x => DocumentService.IsProforma(x.Type)).Select(x => x.Id).ToList();
            // Only proforma ids are sent; GetValueOrDefault then yields the default amount for
            // other documents and for proformas without deductions.
            var deducted = await DocumentService.DeductedAmountsAsync(db, proformas);
            // The list passes false where the detail routes pass true to ToDto.
            return Results.Ok(new Paged<DocumentDto>(
                docs.Select(x => DocumentMapping.ToDto(
                    x, false, deducted.GetValueOrDefault(x.Id))).ToList(),
                total, q.Page, q.Take));
        }).Produces<Paged<DocumentDto>>();
        // Returns 404 through Load when the id does not exist.
        group.MapGet("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var d = await Load(db, id);
            return await Dto(db, d);
        });
        // The issue and post flags chain steps: post also issues first, and the double-entry
        // requirement is checked before anything is written, so a rejection creates nothing.
        group.MapPost("", async (DocumentInput input, bool? issue, bool? post, AppDbContext db, DocumentService svc, ICompanyContext cc) =>
        {
            if (post == true)
                await CompanyEndpoints.RequireDoubleEntryAsync(db, cc.RequireCompany());
            Document doc;
            if (issue == true || post == true)
            {
                // Vytvorenie, vystavenie a zaúčtovanie v jednej transakcii, ak ešte nebeží vonkajšia.
                IDbContextTransaction? tx = db.Database.CurrentTransaction is null
                    ? await db.Database.BeginTransactionAsync()
                    : null;
                // When an outer transaction already exists, tx is null and await using does
                // nothing, so commit or rollback is left to the outer owner. If a step throws
                // before the commit, disposing the uncommitted own transaction rolls it back.
                await using var transaction = tx;
                doc = await svc.CreateAsync(input);
                doc = await svc.IssueAsync(doc);
                // Posting runs only when the status after issuing is Draft or Issued, and its
                // result goes through Szcp.AfterPostAsync as on the separate post route.
                if (post == true && doc.Status is DocumentStatus.Draft or DocumentStatus.Issued)
                    doc = await Szcp.AfterPostAsync(db, await svc.PostAsync(doc, false));
                // Commits only a transaction this handler began itself.
                if (tx is not null) await tx.CommitAsync();
            }
            else
            {
                doc = await svc.CreateAsync(input);
            }
            // The Location header points at the detail route of the new document, and the body
            // uses the same Dto shape as that route.
            var location = $"/api/documents/{doc.Id}";
            var dto = await Dto(db, doc);
            return Results.Created(location, dto);
        }).Produces<DocumentDto>(StatusCodes.Status201Created).OfflineDocument().Idempotent();

        // The loaded entity, including items and payments, is handed to UpdateAsync together with
        // the new input.
        group.MapPut("/{id:guid}", async (Guid id, DocumentInput input, AppDbContext db, DocumentService svc) =>
        {
            var existing = await Load(db, id);
            var doc = await svc.UpdateAsync(existing, input);
            return await Dto(db, doc);
        }).OfflineDocument();
        // The Location points at the list filtered to opening items, since several documents may
        // be created in one call.
        group.MapPost("/opening-items", async (OpeningItemsInput input, AppDbContext db, ICompanyContext cc) =>
        {
            var result = await OpeningItems.CreateAsync(db, cc, input);
            return Results.Created("/api/documents?opening=true", result);
        }).Produces<OpeningItemsResult>(StatusCodes.Status201Created);

        group.MapPost("/{id:guid}/issue", async (Guid id, AppDbContext db, DocumentService svc) =>
        {
            var doc = await Load(db, id);
            doc = await svc.IssueAsync(doc);
            return await Dto(db, doc);
        }).OfflineDocument();
        // The allowNegativeCash flag is honoured only for callers with Full level in the
        // uctovnictvo module. That check runs before the document is loaded, so a forbidden
        // request fails without touching it.
        group.MapPost("/{id:guid}/post", async (Guid id, bool? allowNegativeCash, ClaimsPrincipal me, AppDbContext db, DocumentService svc) =>
        {
            // Zaúčtovanie so záporným zostatkom pokladnice môže potvrdiť len užívateľ
            // s plným právom modulu Účtovníctvo.
            var force = allowNegativeCash == true;
            if (force
                && await Permissions.LevelAsync(me, db, "uctovnictvo") < AccessLevel.Full)
                throw ApiException.Forbidden(
                    "Zaúčtovanie výdavkového pokladničného dokladu so záporným zostatkom pokladnice môže potvrdiť len užívateľ s právom Všetko v module Účtovníctvo.",
                    "cash_negative_balance_forbidden");
            var doc = await Load(db, id);
            // Double-entry accounting is required for the company that owns the document, not for
            // the request context.
            await CompanyEndpoints.RequireDoubleEntryAsync(db, doc.CompanyId);
            var result = await svc.PostAsync(doc, force);
            // The posting result passes through Szcp.AfterPostAsync before the response is built,
            // as in the create route.
            doc = await Szcp.AfterPostAsync(db, result);
            return await Dto(db, doc);
        }).OfflineDocument();
        // Unposting is delegated entirely to the service; no double-entry or permission check is
        // made here.
        group.MapPost("/{id:guid}/unpost", async (Guid id, AppDbContext db, DocumentService svc) =>
        {
            var doc = await Load(db, id);
            doc = await svc.UnpostAsync(doc);
            return await Dto(db, doc);
        });
        // Adds a payment through the service and returns the refreshed detail.
        group.MapPost("/{id:guid}/payments", async (Guid id, PaymentInput p, AppDbContext db, DocumentService svc) =>
        {
            var doc = await Load(db, id);
            doc = await svc.AddPaymentAsync(doc, p);
            return await Dto(db, doc);
        }).Idempotent();
        // The body may be absent; input?.Date then passes a null date to CancelAsync.
        group.MapPost("/{id:guid}/cancel", async (Guid id, CancelInput input, AppDbContext db, DocumentService svc) =>
        {
            var doc = await Load(db, id);
            doc = await svc.CancelAsync(doc, input?.Date);
            return await Dto(db, doc);
        });
        // Sets the flag and timestamp directly and saves, without going through DocumentService
        // and without a status check.
        group.MapPost("/{id:guid}/lock", async (Guid id, AppDbContext db) =>
        {
            var doc = await Load(db, id);
            doc.IsLocked = true;
            doc.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return await Dto(db, doc);
        });
        // Mirrors the lock route, clearing IsLocked with a new UpdatedAt.
        group.MapPost("/{id:guid}/unlock", async (Guid id, AppDbContext db) =>
        {
            var doc = await Load(db, id);
            doc.IsLocked = false;
            doc.UpdatedAt = DateTime.UtcNow;
            await db.SaveChangesAsync();
            return await Dto(db, doc);
        });
        // Vyúčtovacia faktúra z preddavkovej faktúry.
        group.MapPost("/{id:guid}/final-invoice", async (Guid id, AppDbContext db, DocumentService svc) =>
        {
            // The source is loaded with its items and payments; the service builds the final
            // invoice from it.
            var src = await Load(db, id);
            var doc = await svc.CreateFinalInvoiceAsync(src);
            var location = $"/api/documents/{doc.Id}";
            var dto = await Dto(db, doc);
            return Results.Created(location, dto);
        }).Produces<DocumentDto>(StatusCodes.Status201Created);
        // Deletion is checked in order: VAT lock, then document lock, then status.
        group.MapDelete("/{id:guid}", async (Guid id, AppDbContext db) =>
        {
            var doc = await Load(db, id);
            DocumentService.EnsureNotVatLocked(doc);
            DocumentService.EnsureNotLocked(doc);
            // A non-draft document can be removed only if it is an opening item with no payments.
            // An issued opening item with zero payments is deleted; with one payment it gets a
            // Conflict.
            if (doc.Status != DocumentStatus.Draft)
                if (!doc.IsOpeningItem || doc.Payments.Count > 0) // zavádzací záznam bez úhrad možno zmazať
                    throw ApiException.Conflict("Zmazať možno iba rozpracovaný doklad. Ostatné stornujte.");
            db.Documents.Remove(doc);
            await db.SaveChangesAsync();
            return Results.NoContent();
        }).Produces(StatusCodes.Status204NoContent);

        // Prepojenia dokladu: pôvod/nasledovník prevodu, dobropisy, úhrady, zálohy
        // a skladové pohyby.
        group.MapGet("/{id:guid}/links", async (Guid id, AppDbContext db) =>
        {
            // Gathers neighbours in both directions: what this document points to through its own
            // ids, and what points back to it.
            var x = await Load(db, id);
            // The source of a conversion is found by the reverse pointer; if several documents
            // point here, FirstOrDefault returns just one.
            var convertedFrom = await db.Documents.FirstOrDefaultAsync(y => y.ConvertedToId == id);
            var convertedTo = x.ConvertedToId is { } cid ? await db.Documents.FirstOrDefaultAsync(y => y.Id == cid) : null;
            var credited = x.CreditedDocumentId is { } crid ? await db.Documents.FirstOrDefaultAsync(y => y.Id == crid) : null;
            var creditNotes = await db.Documents.Where(y => y.CreditedDocumentId == id).OrderBy(y => y.IssueDate).ToListAsync();
            var paysDoc = x.PaysDocumentId is { } pid ? await db.Documents.FirstOrDefaultAsync(y => y.Id == pid) : null;
            var paidBy = await db.Documents.Where(y => y.PaysDocumentId == id).OrderBy(y => y.IssueDate).ToListAsync();
            // Advance ids are deduplicated, so an advance deducted on several lines appears once;
            // the query is skipped when there are none.
            var advIds = x.Items.Where(i => i.AdvanceDocumentId != null).Select(i => i.AdvanceDocumentId!.Value).Distinct().ToList();
            var deductedAdvances = advIds.Count == 0
                ? new List<Document>()
                : await db.Documents.Where(y => advIds.Contains(y.Id)).ToListAsync();
            // Reverse side: documents whose items deduct this document as an advance, each listed
            // once.
            var deductedByIds = await db.DocumentItems
                .Where(i => i.AdvanceDocumentId == id)
                .Select(i => i.DocumentId).Distinct().ToListAsync();
            var deductedBy = deductedByIds.Count == 0
                ? new List<Document>()
                : await db.Documents.Where(y => deductedByIds.Contains(y.Id)).ToListAsync();
            var movements = await db.StockMovements.Include(m => m.Lines).Where(m => m.DocumentId == id).OrderBy(m => m.Date).ToListAsync();
            var hasStockItems = x.Items.Any(i => i.StockItemId != null);
            var statusOkForStock = x.Status is not (DocumentStatus.Draft or DocumentStatus.Cancelled);
            // A stock movement may be offered only once: the document must be issued or later and
            // not cancelled, hold stock lines, have no movement yet, and be an issued-side Invoice
            // or DeliveryNote.
            bool canCreateMovement = statusOkForStock && hasStockItems && movements.Count == 0
                && DocumentService.IsIssued(x.Type)
                && (x.Type == DocumentType.Invoice || x.Type == DocumentType.DeliveryNote);
            // Same rules for received invoices and received delivery notes, which get a receipt
            // instead.
            bool canCreateReceipt = statusOkForStock && hasStockItems && movements.Count == 0
                && (x.Type is DocumentType.ReceivedInvoice or DocumentType.ReceivedDeliveryNote);
            return Results.Ok(new DocumentLinksDto(
                convertedFrom is null ? null : Brief(convertedFrom),
                convertedTo is null ? null : Brief(convertedTo),
                credited is null ? null : Brief(credited),
                creditNotes.Select(Brief).ToList(),
                paysDoc is null ? null : Brief(paysDoc),
                paidBy.Select(Brief).ToList(),
                deductedAdvances.Select(Brief).ToList(),
                deductedBy.Select(Brief).ToList(),
                movements.Select(m => new StockMovementBrief(m.Id, m.Number, m.Type, m.Date, m.Lines.Count)).ToList(),
                x.JournalEntryId,
                canCreateMovement,
                canCreateReceipt));
        }).Produces<DocumentLinksDto>();

        // Prevod dokladu na nasledujúci doklad (ponuka → objednávka/faktúra,
        // dodací list → faktúra, faktúra → dobropis, …).
        group.MapPost("/{id:guid}/convert", async (Guid id, ConvertInput input, AppDbContext db, DocumentService svc) =>
        {
            // The response is built with DocumentMapping.ToDto directly, not Dto, so the converted
            // document carries no deduction data.
            var src = await Load(db, id);
            var doc = await ConvertAsync(db, svc, src, input.To);
            return Results.Created($"/api/documents/{doc.Id}", DocumentMapping.ToDto(doc, includeItems: true));
        }).Produces<DocumentDto>(StatusCodes.Status201Created);

        // ---- PDF -------------------------------------------------------

        group.MapGet("/{id:guid}/pdf", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            // The company comes from the request context, not from the document.
            var doc = await Load(db, id);
            var company = await db.Companies.FindAsync(cc.RequireCompany())
                          ?? throw ApiException.NotFound("Firma");
            // Accounts with an empty IBAN are skipped; the default account wins, then the lowest
            // SequenceNo. If none is left, null reaches the renderer.
            var bankAccount = await db.BankAccounts
                .OrderByDescending(b => b.IsDefault).ThenBy(b => b.SequenceNo)
                .FirstOrDefaultAsync(b => b.Iban != "");
            // Deducted advances are fetched only when a line references one; otherwise the
            // renderer gets null.
            var deducted = doc.Items.Any(i => i.AdvanceDocumentId != null)
                ? await DocumentService.DeductedAdvancesAsync(db, doc)
                : null;
            return Results.File(InvoicePdf.Render(doc, company, bankAccount, null, deducted),
                "application/pdf", doc.Number + ".pdf");
        }).Produces<Stream>(StatusCodes.Status200OK, "application/pdf");

        // Daňový doklad k prijatej platbe k preddavkovej faktúre.
        group.MapGet("/{id:guid}/payments/{paymentId:guid}/tax-document.pdf", async (Guid id, Guid paymentId, AppDbContext db, ICompanyContext cc) =>
        {
            // Only a payment on an issued proforma gets this tax document; other types give
            // BadRequest.
            var advance = await Load(db, id);
            if (advance.Type != DocumentType.IssuedProforma) throw ApiException.BadRequest("Daňový doklad k prijatej platbe sa vystavuje k úhrade odoslanej preddavkovej faktúry.");
            // Payments are numbered by date, then Id for ties, and the payment's 1-based position
            // names the file. The third payment of proforma P1 becomes "P1-DD3.pdf".
            var ordered = advance.Payments.OrderBy(p => p.Date).ThenBy(p => p.Id).ToList();
            var index = ordered.FindIndex(p => p.Id == paymentId);
            if (index < 0) throw ApiException.NotFound("Úhrada");
            var company = await db.Companies.FindAsync(cc.RequireCompany()) ?? throw ApiException.NotFound("Firma");
            // VAT percentages are taken as valid on the payment date, not on the proforma's issue
            // date.
            var ratePercents = VatRates.PercentagesAt(await VatRates.AllAsync(db), ordered[index].Date);
            return Results.File(InvoicePdf.RenderAdvanceTaxDocument(advance, ordered[index], index + 1, company, ratePercents),
                "application/pdf", $"{advance.Number}-DD{index + 1}.pdf");
        }).Produces<Stream>(StatusCodes.Status200OK, "application/pdf");
    }

    /// <summary>
    /// Every per-id route relies on this eager load of Items and Payments, for example delete reads
    /// Payments.Count and links reads Items. An unknown id ends in NotFound.
    /// </summary>
    private static async Task<Document> Load(AppDbContext db, Guid id) =>
        await db.Documents.Include(x => x.Items).Include(x => x.Payments).FirstOrDefaultAsync(x => x.Id == id)
        ?? throw ApiException.NotFound("Doklad");

    /// Detail dokladu: pri preddavkovej faktúre odpočítaná suma a doklady, ktoré ju
    /// odpočítali; pri ostatných dokladoch odpočítané zálohy.
    private static async Task<DocumentDto> Dto(AppDbContext db, Document d)
    {
        if (DocumentService.IsProforma(d.Type))
        {
            // The deducted total is the sum of the deducting amounts rounded by Money.R2, passed
            // along with the list itself.
            var ded = await DocumentService.DeductingDocumentsAsync(db, d.Id);
            return DocumentMapping.ToDto(d, true, Money.R2(ded.Sum(x => x.Amount)), null, ded);
        }
        // The advance lookup runs only when some line points at an advance document.
        var advs = d.Items.Any(i => i.AdvanceDocumentId != null)
            ? await DocumentService.DeductedAdvancesAsync(db, d) : null;
        return DocumentMapping.ToDto(d, true, deductedAdvances: advs);
    }

    /// Povolené páry prevodu.
    public static bool ConvertAllowed(DocumentType from, DocumentType to) =>
        (from, to) switch
        {
            (DocumentType.Quote, DocumentType.Invoice) => true,
            (DocumentType.Quote, DocumentType.OrderReceived) => true,
            (DocumentType.OrderReceived, DocumentType.Invoice) => true,
            (DocumentType.OrderReceived, DocumentType.DeliveryNote) => true,
            (DocumentType.DeliveryNote, DocumentType.Invoice) => true,
            (DocumentType.Invoice, DocumentType.CreditNote) => true,
            (DocumentType.Invoice, DocumentType.DeliveryNote) => true,
            (DocumentType.ReceivedDeliveryNote, DocumentType.ReceivedInvoice) => true,
            (DocumentType.ReceivedInvoice, DocumentType.ReceivedCreditNote) => true,
            _ => false,
        };

    /// Vytvorí z dokladu nasledujúci doklad a oba doklady prepojí.
    public static async Task<Document> ConvertAsync(AppDbContext db, DocumentService svc,
        Document src, DocumentType to)
    {
        // Cancellation is checked before the type pair, so a cancelled source yields Conflict even
        // for a pair that ConvertAllowed rejects.
        if (src.Status == DocumentStatus.Cancelled)
            throw ApiException.Conflict("Stornovaný doklad nemožno previesť.");
        if (!ConvertAllowed(src.Type, to))
            throw ApiException.BadRequest(
                $"Prevod {DocumentService.TypeName(src.Type)} → {DocumentService.TypeName(to)} nie je podporovaný.");

        // Credit notes keep each line's original VAT rate code; other targets recode it to rates
        // valid on the conversion day.
        var creditNote = to is DocumentType.CreditNote or DocumentType.ReceivedCreditNote;
        // DateTime.Today is the server's local date; it fills the date positions of the new
        // document and drives the rate recoding.
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Sadzby DPH pre prepočet kódov sadzieb k dátumu prevodu.
        var allRates = await VatRates.AllAsync(db);

        // Order number: the source's own OrderNumber if set, else the number of a received order.
        // Delivery note number works the same way for delivery notes. Advance links are cleared,
        // and the simplified-invoice flag is carried only into credit notes.
        var input = new DocumentInput(
            to,
            null,                    // číslo pridelí vlastný rad
            src.PartnerId,
            today,
            null,
            today,
            today,
            src.Currency,
            src.ExchangeRate,
            null,
            src.ConstantSymbol,
            null,
            src.OrderNumber ?? (src.Type == DocumentType.OrderReceived ? src.Number : null), // číslo objednávky
            src.Note,
            src.TextAbove, src.TextBelow,
            src.PaymentMethod,
            src.Items.OrderBy(i => i.LineNo).Select(i => new DocumentItemDto(
                null, i.LineNo, i.Description, i.Quantity, i.Unit, i.UnitPrice,
                creditNote ? i.VatRateCode : VatRates.Recode(allRates, i.VatRateCode, today), i.DiscountPercent, // dobropis ponecháva pôvodnú sadzbu
                i.AccountNumber,
                null, null, null,
                i.StockItemId,
                null, // AdvanceDocumentId: nová faktúra tú istú zálohu neodpočíta znova
                VatSumTypes.CopyCode(i.VatSumType, to, i.VatRate), i.CustomsCode)).ToList(),
            src.DeliveryNoteNumber ?? (src.Type == DocumentType.DeliveryNote ? src.Number : null),
            src.ContractNumber,
            src.Transport,
            src.VatOnPayment,
            null, null, null, null, null,
            false, false,
            null, null,
            false,
            creditNote ? src.IsSimplifiedInvoice : null,
            null, null, null, null, null, null, null,
            false);

        // The copy is created through the service; dimensions and links are set on it and on the
        // source afterwards.
        var copy = await svc.CreateAsync(input);

        // Riadkové dimenzie sa prenášajú priamo na položky vytvoreného dokladu.
        foreach (var (item, index) in src.Items.OrderBy(i => i.LineNo).Select((x, k) => (x, k)))
        {
            // Lines are paired by position in LineNo order, so the copy is expected to keep the
            // source's line order. If the copy has fewer lines, copying stops at the first missing
            // one.
            var c = copy.Items.OrderBy(i => i.LineNo).ElementAtOrDefault(index);
            if (c is null) break;
            c.CostCenterId = item.CostCenterId;
            c.ProjectId = item.ProjectId;
            c.ActivityId = item.ActivityId;
            c.EmployeeId = item.EmployeeId;
        }
        // A credit note points back at the invoice and reuses its variable symbol if none was set.
        // The source's ConvertedTo is filled only when empty, so a second credit note leaves the
        // first link in place.
        if (creditNote)
        {
            copy.CreditedDocumentId = src.Id;
            copy.CreditedDocumentNumber = src.Number;
            copy.VariableSymbol ??= src.VariableSymbol;          // párovanie podľa pôvodnej faktúry
            if (src.ConvertedToId is null)                       // existujúci prevod sa neprepisuje
            {
                src.ConvertedToId = copy.Id;
                src.ConvertedToNumber = copy.Number;
            }
        }
        else
        {
            // Every other conversion overwrites the source's forward link with the new document.
            src.ConvertedToId = copy.Id;
            src.ConvertedToNumber = copy.Number;
        }
        // One save persists the line dimensions and the links on both documents.
        await db.SaveChangesAsync();
        return copy;
    }

    /// <summary>
    /// Compact summary used for every related document in the links response.
    /// </summary>
    internal static DocumentLinkBrief Brief(Document y) => new(
        y.Id, y.Number, y.Type, y.Status, y.IssueDate, y.TotalGross, y.Currency);
}
