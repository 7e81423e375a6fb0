/*
 * Declares two immutable positional records for payment and advance-link data, with value
 * equality; the trailing parameters have defaults, so callers can leave them out.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Documents;

/// <summary>
/// When omitted, AmountEur is null, not zero, unlike VatAmount and FxDifference, which default to
/// zero.
/// </summary>
public record PaymentDto(
    Guid Id, DateOnly Date, decimal Amount, PaymentMethod Method,
    string? BankStatementNumber, Guid? VatEntryId = null,
    decimal VatAmount = 0m, Guid? JournalEntryId = null,
    Guid? PayingDocumentId = null, decimal? AmountEur = null, decimal FxDifference = 0m);

public record AdvanceLinkDto(
    Guid DocumentId, DocumentType Type, string Number, DateOnly IssueDate,
    DocumentStatus Status, decimal Amount, decimal PaidAmount = 0m);
