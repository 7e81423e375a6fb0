using Briremex.Api.Domain;

namespace Briremex.Api.Features.Documents;

/// <summary>
/// Compact summary of a stock movement linked to a document. Lines is a count, not the line data.
/// </summary>
public record StockMovementBrief(Guid Id, string Number, StockMovementType Type, DateOnly Date, int Lines);

/// <summary>
/// Cross-document links: which document this derives from / converts to / is
/// credited by / pays for / deducts, plus its stock movements and journal entry. Read-only.
/// </summary>
public record DocumentLinksDto(
    DocumentLinkBrief? ConvertedFrom,
    DocumentLinkBrief? ConvertedTo,
    DocumentLinkBrief? CreditedDocument,
    List<DocumentLinkBrief> CreditNotes,
    DocumentLinkBrief? PaysDocument,
    List<DocumentLinkBrief> PaidBy,
    List<DocumentLinkBrief> DeductedAdvances,
    List<DocumentLinkBrief> DeductedBy,
    List<StockMovementBrief> StockMovements,
    Guid? JournalEntryId,
    /// A sales invoice or delivery note (not draft, not cancelled) with stock lines and no stock
    /// movement yet: a stock issue can be created for it.
    bool CanStockIssue,
    /// A received invoice or delivery note (not draft, not cancelled) with stock lines and no stock
    /// movement yet: a stock receipt can be created for it.
    bool CanStockReceipt
);
