/*
 * Serves the e-invoice endpoints under /einvoice. They report a document's e-invoice status,
 * download an issued invoice or credit note as UBL, return the stored original file of a received
 * e-invoice, and import an uploaded UBL file as a draft received document. The status and UBL
 * endpoints both load the document with its items and call BuildAsync. BuildAsync checks the
 * company scope, gathers the company, bank account, partner, stock items and deducted advance
 * numbers, and builds the XML. It then checks the XML against the rules, and any violation
 * replaces the XML with a list of messages.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Features.Vat;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.EInvoice;

/// <summary>
/// Elektronická faktúra – Peppol BIS Billing 3.0. Vydané faktúry a dobropisy na stiahnutie ako
/// <b>UBL 2.1 XML</b>, pôvodný súbor prijatej e-faktúry a načítanie prijatej e-faktúry ako návrhu
/// došlého dokladu. Doklad, ktorý pravidlá normy zamietnu, sa ako e-faktúra nevydá.
/// </summary>
public sealed class EInvoiceModule : IEndpointModule
{
    /// <summary>
    /// Error code sent with the 400 response when BuildAsync yields no XML, so a client can tell an
    /// incomplete e-invoice apart from other bad requests.
    /// </summary>
    public const string ExportRefusedCode = "einvoice_incomplete";

    public string Prefix => "/einvoice";
    public string PermissionModule => "fakturacia";

    public void Map(RouteGroupBuilder secured)
    {
        var g = secured.MapGroup(Prefix);

        g.MapGet("/documents/{id:guid}/info", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadAsync(db, id);
            // BuildAsync runs only for supported types, so an unsupported document gets an empty
            // problem list here rather than the "only issued invoice or credit note" message. The
            // type check below still sets supports to false for it.
            var problems = UblExport.Supports(doc.Type)
                ? (await BuildAsync(db, cc, doc)).Problems
                : Array.Empty<string>();
            // Only the file name and timestamp are projected, so the stored content is not loaded
            // just to report that it exists.
            var p = await db.Set<EInvoicePayload>().Where(x => x.DocumentId == id)
                .Select(x => new { x.FileName, x.CreatedAt }).FirstOrDefaultAsync();
            bool supports = UblExport.Supports(doc.Type) && problems.Count == 0;
            return Results.Ok(new EInvoiceInfoDto(supports, problems,
                p != null, p?.FileName, p == null ? null : Ekasa.Utc(p.CreatedAt)));
        })
        .WithSummary("Stav e-faktúry dokladu – či ho možno stiahnuť ako UBL, čo mu chýba a či má pôvodný súbor prijatej e-faktúry")
        .Produces<EInvoiceInfoDto>();

        g.MapGet("/documents/{id:guid}/ubl", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            var doc = await LoadAsync(db, id);
            var build = await BuildAsync(db, cc, doc);
            // Xml is null when the type is unsupported, when the builder refused the document, or
            // when rule violations were found. Each case is reported with its Problems under the
            // "einvoice" key.
            if (build.Xml == null)
                throw new ApiException(400, "E-faktúru nemožno vytvoriť",
                    "E-faktúru nemožno vytvoriť – chýba: " + string.Join("; ", build.Problems) + ".",
                    new Dictionary<string, string[]> { ["einvoice"] = build.Problems.ToArray() },
                    ExportRefusedCode);
            return Results.File(UblExport.ToBytes(build.Xml), "application/xml", UblExport.FileName(doc));
        })
        .WithSummary("E-faktúra dokladu – vydaná faktúra / dobropis ako súbor UBL 2.1 podľa Peppol BIS Billing 3.0 (400 einvoice_incomplete so zoznamom chýbajúcich údajov)")
        .Produces<Stream>(200, "application/xml");

        g.MapGet("/documents/{id:guid}/source", async (Guid id, AppDbContext db, ICompanyContext cc) =>
        {
            cc.RequireCompany();
            var p = await db.Set<EInvoicePayload>().FirstOrDefaultAsync(p => p.DocumentId == id)
                ?? throw ApiException.NotFound("Pôvodný súbor e-faktúry");
            return Results.File(p.Content, "application/xml", p.FileName);
        })
        .WithSummary("Pôvodný súbor prijatej e-faktúry (UBL), z ktorého došlý doklad vznikol")
        .Produces<Stream>(200, "application/xml");

        g.MapPost("/received", async (IFormFile file, AppDbContext db, ICompanyContext cc, DocumentService svc) =>
        {
            cc.RequireCompany();
            // The limit is 5 × 1024 × 1024 = 5,242,880 bytes and is checked before the upload is
            // copied into memory.
            if (file.Length > 5 * 1024 * 1024)
                throw ApiException.BadRequest("Súbor e-faktúry je väčší ako 5 MB.", "einvoice_invalid");
            await using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            // The whole file is passed as a byte array along with the uploaded file name. The
            // returned DocumentId builds the Location path /api/documents/{id}.
            var r = await UblImport.ImportAsync(db, cc, svc, ms.ToArray(), file.FileName);
            return Results.Created($"/api/documents/{r.DocumentId}", r);
        })
        .WithSummary("Načítanie e-faktúry – súbor UBL Invoice / CreditNote (Peppol BIS Billing 3.0) vytvorí návrh došlej faktúry / dobropisu na kontrolu (409 einvoice_duplicate)")
        .Produces<UblImportResult>(201)
        .DisableAntiforgery();
    }

    /// <summary>Doklad s položkami.</summary>
    private static async Task<Document> LoadAsync(AppDbContext db, Guid id)
        => await db.Documents.Include(x => x.Items).FirstOrDefaultAsync(x => x.Id == id)
           ?? throw ApiException.NotFound("Doklad");

    /// <summary>Zostaví UBL a <b>skontroluje ho pravidlami normy</b>. Doklad, ktorý pravidlá
    /// zamietnu, sa nevydá – výsledok nesie len zoznam porušených pravidiel.
    /// </summary>
    public static async Task<UblExportResult> BuildAsync(AppDbContext db, ICompanyContext cc, Document doc)
    {
        var companyId = cc.RequireCompany();
        // Both the context's current company and the document's company must equal the required
        // company. A mismatch is reported as NotFound, the same as a missing document.
        if (db.CurrentCompanyId != companyId || doc.CompanyId != companyId)
            throw ApiException.NotFound("Doklad");
        var company = await db.Companies.FirstOrDefaultAsync(c => c.Id == companyId)
                      ?? throw ApiException.NotFound("Firma");
        if (!UblExport.Supports(doc.Type))
            return new UblExportResult(null, new[] { "E-faktúru možno vytvoriť len z vydanej faktúry alebo vydaného dobropisu." });

        // A default account sorts first because true orders above false when descending; ties go
        // to the lowest SequenceNo. Accounts with an empty IBAN are skipped. With no match, the
        // company IBAN is used and no BIC.
        var bank = await db.BankAccounts.OrderByDescending(b => b.IsDefault).ThenBy(b => b.SequenceNo)
            .FirstOrDefaultAsync(b => b.Iban != "");
        Guid? pid = doc.PartnerId;
        var partner = pid == null ? null
            : await db.Partners.FirstOrDefaultAsync(p => p.Id == pid);

        // Each stock item is fetched once. When no item references stock, the query is skipped and
        // an empty dictionary is passed.
        var stockIds = doc.Items.Where(i => i.StockItemId != null).Select(i => i.StockItemId!.Value).Distinct().ToList();
        var stock = stockIds.Count == 0 ? new Dictionary<Guid, StockItem>()
            : await db.StockItems.Where(s => stockIds.Contains(s.Id)).ToDictionaryAsync(s => s.Id);

        // Deducted advance numbers are queried only when some item references an advance document.
        var advances = doc.Items.Any(i => i.AdvanceDocumentId != null)
            ? (await DocumentService.DeductedAdvancesAsync(db, doc)).Select(a => a.Number).ToList()
            : new List<string>();

        var export = UblExport.Build(new UblExportInput(doc, company, VatPolicy.Of(company),
            bank?.Iban ?? company.Iban, bank?.Bic,
            PeppolIds.Effective(partner?.PeppolId, doc.PartnerCountry, doc.PartnerDic),
            stock, advances));
        // When the builder has already refused the document, its own problems are returned without
        // the rule check.
        if (export.Xml == null) return export;

        // celá norma: doklad, ktorý pravidlá zamietnu, sa ako e-faktúra nevydá
        var violations = UblRules.Check(export.Xml, true);
        // Each violation becomes one message made of its rule identifier and text.
        return violations.Count == 0 ? export
            : new UblExportResult(null, violations.Select(v => $"pravidlo e-faktúry {v.Rule}: {v.Message}").ToList());
    }
}
