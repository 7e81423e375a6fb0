using Briremex.Api.Domain;

namespace Briremex.Api.Features.Documents;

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
    /// Sales with stock lines that haven't been issued — drive the Izdaj / Storniraj izdatnico
    /// actions the same way Confirm/Cancel work.
    bool CanStockIssue,
    /// A cancelled sales invoice can put its still-issued stock back at the customer location.
    bool CanStockReceipt
);
