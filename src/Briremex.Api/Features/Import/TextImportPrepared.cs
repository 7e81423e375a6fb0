/*
 * Holds the output of preparing a text import: per-document plans with their resolved document,
 * partner, status and issues, plus file-level lists of new accounts, new partners and changed
 * rates.
 */
using System.Text.Json;
using System.Text.Unicode;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Import;

public sealed class PreparedDocument
{
    public required EudDocumentPlan Plan { get; init; }
    public Domain.Document? Document { get; set; }
    public Domain.Partner? Partner { get; set; }
    public bool PartnerIsNew { get; set; }
    public string Status { get; set; } = "new";
    public Guid? ExistingId { get; set; }
    public decimal PostingDifference { get; set; }

    public List<ImportIssue> Issues { get; } = [];

    public List<JournalLinePreview> Expected { get; } = [];

    public List<JournalLinePreview> Ours { get; } = [];
    /// <summary>
    /// True only while Status is still "new" and a Document has been set.
    /// </summary>
    public bool IsNew => Status == "new" && Document is not null;
    /// <summary>
    /// A single issue with Severity "error" is enough; an empty list gives false.
    /// </summary>
    public bool HasErrors => Issues.Any(i => i.Severity == "error");
}

public sealed class TextImportPrepared
{
    public required TextImportAnalysis Analysis { get; init; }
    public required TextImportOptions Options { get; init; }
    public required EudFile File { get; init; }
    public required List<PreparedDocument> Documents { get; init; }
    public required List<Account> NewAccounts { get; init; }
    public required List<Partner> NewPartners { get; init; }
    public required List<VatRate> ChangedRates { get; init; }
}
