namespace Briremex.Api.Features.EInvoice;

/// <summary>E-invoice state of a document: whether it can be exported as UBL, what is missing, and whether it has the source file of a received e-invoice.</summary>
public sealed record EInvoiceInfoDto(
    bool CanExport,
    IReadOnlyList<string> Problems,
    bool HasSource,
    string? SourceFileName,
    DateTime? SourceImportedAt);
