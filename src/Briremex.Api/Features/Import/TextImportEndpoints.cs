/*
 * Exposes two form-upload endpoints under /import/text that read an uploaded text export, analyze
 * it for the current company, and either return the analysis or run the import. Both endpoints
 * share ReadAsync, which reads the file bytes and turns form fields into TextImportOptions. Each
 * request first checks the caller's import role and that import is enabled for the company. Only
 * then is the file read and analyzed. The /run path also passes the analyzer's prepared result to
 * TextImportRunner. The preview endpoints from OmegaMonthPreview are mapped onto the same route
 * group.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Import;

public record TextImportCreatedDocument(
    Guid Id, DocumentType Type, string Number, bool Posted);

public record TextImportResult(
    int Partners,
    int Accounts,
    int Documents,
    int Posted,
    int Payments,
    int Skipped,
    List<TextImportCreatedDocument> Created,
    List<ImportIssue> Issues,
    Guid AuditId,
    string Sha256);

public static class TextImportEndpoints
{
    /// <summary>
    /// The limit is 20,971,520 bytes. It is compared with IFormFile.Length before any bytes are
    /// copied into memory.
    /// </summary>
    public const long MaxFileBytes = 20 * 1024 * 1024;

    public static void MapTextImport(this RouteGroupBuilder g)
    {
        OmegaMonthPreview.Map(g);

        var grp = g.MapGroup("/import/text");

        grp.MapPost("/analyze", async (
            [FromForm] IFormFile file, HttpRequest req,
            System.Security.Claims.ClaimsPrincipal me,
            AppDbContext db, ICompanyContext cc, DocumentService svc) =>
        {
            // The role and company checks come before ReadAsync, so a refused request never has
            // its upload read.
            LegacyImportEndpoints.RequireImportRole(me);
            var company = await LegacyImportEndpoints.RequireImportEnabledAsync(db, cc);
            var (bytes, opts) = await ReadAsync(file, req);
            var prep = await TextImportAnalyzer.AnalyzeAsync(db, svc, company.Id,
                SafeName(file.FileName), bytes, opts);

            // analýza v žiadnom prípade nezapisuje — ani doklady
            db.ChangeTracker.Clear();
            return Results.Ok(prep.Analysis);
        })
            .DisableAntiforgery()
            .Produces<TextImportAnalysis>();

        grp.MapPost("/run", async (
            [FromForm] IFormFile file, HttpRequest req,
            System.Security.Claims.ClaimsPrincipal me,
            AppDbContext db, ICompanyContext cc, DocumentService svc) =>
        {
            LegacyImportEndpoints.RequireImportRole(me);
            var company = await LegacyImportEndpoints.RequireImportEnabledAsync(db, cc);
            var (bytes, opts) = await ReadAsync(file, req);

            // The run repeats the analysis on the same bytes and options rather than reusing any
            // earlier /analyze response.
            var prep = await TextImportAnalyzer.AnalyzeAsync(db, svc, company.Id,
                SafeName(file.FileName), bytes, opts);
            var result = await TextImportRunner.RunAsync(db, svc, company.Id, prep);
            return Results.Ok(result);
        })
            .DisableAntiforgery()
            .Produces<TextImportResult>();
    }

    private static async Task<(byte[] bytes, TextImportOptions opts)> ReadAsync(
        IFormFile file, HttpRequest req)
    {
        var bytes = await ReadFileAsync(file, req.HttpContext.RequestAborted);
        var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
        // A flag takes its form value only when that value parses as a boolean. A missing key, or
        // a value such as "yes", gives the fallback.
        bool B(string key, bool fallback)
            => form is not null && bool.TryParse(form[key].FirstOrDefault(), out var v) ? v : fallback;
        // Keys are split on commas, semicolons and spaces, with blanks dropped: "A1, B2;;C3" gives
        // [A1, B2, C3]. An empty list becomes null, the same as an absent field.
        List<string>? keys = form?["onlyImportKeys"].FirstOrDefault() is { } k
            ? k.Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries
                | StringSplitOptions.TrimEntries).ToList()
            : null;
        var opts = new TextImportOptions(
            CreateMissingAccounts: B("createMissingAccounts", false),
            ApplyVatAccounts: B("applyVatAccounts", false),
            PostDocuments: B("postDocuments", true),
            CreatePartners: B("createPartners", true),
            ImportPayments: B("importPayments", true),
            SkipExisting: B("skipExisting", true),
            OnlyImportKeys: keys is { Count: > 0 } ? keys : null);
        return (bytes, opts);
    }

    internal static async Task<byte[]> ReadFileAsync(IFormFile file, CancellationToken ct)
    {
        if (file.Length > MaxFileBytes)
            throw new ApiException(413, "Súbor je príliš veľký",
                $"Súbor má {file.Length / 1024 / 1024} MB, limit je {MaxFileBytes / 1024 / 1024} MB.",
                errorCode: "import_file_too_large");
        if (file.Length == 0)
            throw ApiException.BadRequest("Súbor je prázdny.", "import_file_encoding");
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms, ct);
        return ms.ToArray();
    }

    /// <summary>
    /// Only the last path segment is kept, then trimmed. An empty result becomes "export.txt", and
    /// anything over 120 characters is cut to its first 120.
    /// </summary>
    internal static string SafeName(string? name)
    {
        var n = Path.GetFileName(name ?? "").Trim();
        return n.Length == 0 ? "export.txt" : (n.Length <= 120 ? n : n[..120]);
    }
}
