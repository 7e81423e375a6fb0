/*
 * Runs a trial import of an EÚD export for one month inside a database transaction that is always
 * rolled back, and returns that month's reports with counts and issues. The endpoint checks access
 * and that the posted company is still the open one, then parses the month, reads the file and
 * passes everything to CalculateAsync. CalculateAsync analyzes the file and rejects an empty
 * export or any document dated outside the month. It then runs the import and builds the reports
 * from the uncommitted rows within the same transaction. The rollback in finally discards the
 * imported rows on success and on failure alike.
 */
using System.Data;

using Microsoft.EntityFrameworkCore;

using Briremex.Api.Data;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Import;

/// <summary>Kontrola prenosu v rovnakom rozsahu ako stavové zostavy Omeny.</summary>
public sealed record OmegaMonthSnapshot(Guid CompanyId, string Ico, string Dic, string IcDph, string Month, Dictionary<string, OmegaMonthSection> Sections);

public sealed record OmegaMonthSection(List<OmegaMonthRow> Rows, List<string> Issues);

public sealed record OmegaMonthRow(string Key, string Label, Dictionary<string, decimal> Values);

public sealed record OmegaMonthPreviewResult(OmegaMonthSnapshot Actual, int ImportedDocuments, int PostedDocuments, int SkippedDocuments, int Payments, bool Complete, IReadOnlyList<ImportIssue> Issues);

public static class OmegaMonthPreview
{
    public static void Map(RouteGroupBuilder group) => group.MapPost("/import/omega-month/preview", async (
        IFormFile file, [Microsoft.AspNetCore.Mvc.FromForm] string month, [Microsoft.AspNetCore.Mvc.FromForm] Guid companyId,
        System.Security.Claims.ClaimsPrincipal me, HttpResponse response,
        AppDbContext db, ICompanyContext cc, DocumentService svc, CancellationToken ct) =>
    {
        // The result describes data that is rolled back afterwards, so clients are told not to
        // cache it.
        response.Headers.CacheControl = "no-store";
        await OmegaMonthReports.RequireAccessAsync(me, db, cc);
        // Files chosen for one company must not be trial-posted into a different company that was
        // opened meanwhile.
        if (companyId != cc.RequireCompany()) throw ApiException.BadRequest("Otvorená firma sa zmenila. Vyberte súbory znova pre požadovanú firmu.", "omega_company_changed");
        var from = OmegaMonthReports.ParseMonth(month);
        var bytes = await TextImportEndpoints.ReadFileAsync(file, ct);
        return Results.Ok(await CalculateAsync(db, cc, svc, from, TextImportEndpoints.SafeName(file.FileName), bytes, ct));
    }).DisableAntiforgery().Produces<OmegaMonthPreviewResult>().WithSummary("Skúšobne zaúčtovať export EÚD za uzavretý mesiac a vrátiť porovnávacie zostavy");

    public static async Task<OmegaMonthPreviewResult> CalculateAsync(AppDbContext db, ICompanyContext cc, DocumentService svc,
        DateOnly from, string fileName, byte[] bytes, CancellationToken ct)
    {
        var id = cc.RequireCompany();
        // PostgreSQL gets RepeatableRead and other providers Serializable, so the month is read
        // under a stable view within the same transaction.
        var isolation = db.Database.IsNpgsql() ? IsolationLevel.RepeatableRead : IsolationLevel.Serializable;
        await using var tx = await db.Database.BeginTransactionAsync(isolation, ct);
        try
        {
            var options = new TextImportOptions(true, true, true, true, true, true, null);
            var prepared = await TextImportAnalyzer.AnalyzeAsync(db, svc, id, fileName, bytes, options);
            var eudDocuments = prepared.File.Documents.ToList();
            if (eudDocuments.Count == 0) throw ApiException.BadRequest("Export EÚD neobsahuje žiadny doklad. Na kontrolu už prenesených kníh pokračujte bez súboru EÚD.", "omega_empty_eud");
            // The month is the half-open range [from, to): a document dated on the first day of
            // the next month fails the check.
            var to = from.AddMonths(1);
            foreach (var document in eudDocuments)
            {
                // The accounting date is preferred, then the tax date, then the issue date; a
                // document with none of them passes the check.
                var date = document.Header.AccountingDate ?? document.Header.TaxDate ?? document.Header.IssueDate;
                if (date is null || (date >= from && date < to)) continue;
                throw ApiException.BadRequest($"Doklad {document.Number} na riadku {document.LineNo} je mimo vybraného mesiaca. Exportujte doklady za jedno účtovné obdobie.", "omega_month_mismatch");
            }
            // RunAsync receives no token, so this is the last point where cancellation stops the
            // work before the import.
            ct.ThrowIfCancellationRequested();
            var result = await TextImportRunner.RunAsync(db, svc, id, prepared);
            // Clearing the tracker makes BuildAsync query the database instead of reusing entities
            // left tracked by the import.
            db.ChangeTracker.Clear();
            var actual = await OmegaMonthReports.BuildAsync(db, cc, from, ct);
            var issues = new List<ImportIssue>(result.Issues);
            foreach (var document in eudDocuments.Where(d => EudDocumentMapper.TypeOf(d.Kind) is null))
                issues.Add(new ImportIssue("warning", "omega_unsupported_document", $"Doklad {document.Number} z evidencie {document.Header.EvidenceCode} skúšobný import nepreniesol.", document.LineNo, document.Number));
            // For example, 10 EÚD documents with 7 imported gives 3 skipped and one warning.
            var skipped = eudDocuments.Count - result.Documents;
            if (skipped > 0) issues.Add(new ImportIssue("warning", "omega_skipped_documents", $"Skúšobný import vynechal {skipped} dokladov. Skontrolujte existujúce doklady, nepodporované druhy a chyby exportu.", null, null));
            foreach (var block in prepared.File.Blocks.Where(b => b.Skipped))
                issues.Add(new ImportIssue("warning", "omega_skipped_block", $"Blok {block.DataType} z riadka {block.LineNo} nie je exportom účtovných dokladov T00.", block.LineNo, null));
            // An empty list counts as complete; any warning added above makes it incomplete.
            var complete = issues.All(i => i.Severity == "info");
            return new OmegaMonthPreviewResult(actual, result.Documents, result.Posted, skipped, result.Payments, complete, issues);
        }
        finally
        {
            // CancellationToken.None lets the rollback run even after the request was cancelled;
            // clearing afterwards leaves no entities from the discarded transaction in the
            // context.
            await tx.RollbackAsync(CancellationToken.None);
            db.ChangeTracker.Clear();
        }
    }
}
