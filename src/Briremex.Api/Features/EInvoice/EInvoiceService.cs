namespace Briremex.Api.Features.EInvoice;

/// <summary>What the filing page shows about ERD for one quarter.</summary>
public sealed record EInvoiceInfoDto(
    bool CanExport,
    IReadOnlyList<string> Problems,
    bool HasSource,
    string? SourceFileName,
    DateTime? SourceImportedAt);
