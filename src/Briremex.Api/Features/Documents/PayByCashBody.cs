/*
 * Declares the record shapes used to pay a document in cash or through a bank statement line, and
 * for bulk actions whose result sorts rows into posted, skipped and failed lists.
 */
namespace Briremex.Api.Features.Documents;

/// <summary>
/// Only Date and Amount are required; the other parameters default to null when omitted.
/// </summary>
public record PayByCashInput(DateOnly Date, decimal Amount, string? Text = null, string? SeriesCode = null,
    Guid? CashRegisterId = null);

public record PayByCashResult(DocumentDto CashDocument, DocumentDto Document);

public record PayByBankLineInput(
    DateOnly Date,
    decimal Amount,
    Guid? StatementId = null,
    Guid? BankAccountId = null);

public record PayByBankLineResult(
    Guid StatementId,
    string? StatementNumber,
    DateOnly StatementDate,
    Guid LineId,
    int LineNo,
    decimal LineAmount,
    bool StatementCreated,
    DocumentDto Document);

public record BulkIdsInput(List<Guid> Ids);

/// <summary>
/// Reason defaults to null.
/// </summary>
public record BulkRowResult(Guid Id, string Number, string? Reason = null);

public record BulkPostResult(
    List<BulkRowResult> Posted,
    List<BulkRowResult> Skipped,
    List<BulkRowResult> Failed);
