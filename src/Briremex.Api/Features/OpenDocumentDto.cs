/*
 * Immutable record of one document's identity, partner, dates, currency and money figures (gross
 * total, paid amount, remaining), plus VAT-lock and variable-symbol fields.
 */
namespace Briremex.Api.Features;

/// <summary>
/// PartnerId and DueDate are nullable, so a document may lack a partner link or due date.
/// </summary>
public record OpenDocumentDto(
    System.Guid Id,
    Briremex.Api.Domain.DocumentType Type,
    string Number,
    Briremex.Api.Domain.DocumentStatus Status,
    System.Guid? PartnerId,
    string PartnerName,
    System.DateOnly IssueDate,
    System.DateOnly? DueDate,
    string Currency,
    decimal TotalGross,
    decimal PaidAmount,
    decimal Remaining,
    bool VatLocked,
    string VariableSymbol);
