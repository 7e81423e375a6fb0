/*
 * Declares two immutable records: one carrying a bank-line update, the other describing a bank
 * line with its matched document and rule.
 */
namespace Briremex.Api.Features;

/// <summary>
/// ClearMatch and ExchangeRate default to false and null, so callers may supply only the first two
/// values.
/// </summary>
public record BankLineUpdate(Guid? MatchedDocumentId, string AccountNumber, bool ClearMatch = false, decimal? ExchangeRate = null);

/// <summary>
/// Every parameter after Status is optional and defaults to null.
/// </summary>
public record BankLineDto(Guid Id, int LineNo, DateOnly Date, decimal Amount, string? CounterpartyName, string? CounterpartyIban, string? VariableSymbol, string? ConstantSymbol, string? SpecificSymbol, string? Message, Guid? MatchedDocumentId, string? MatchedDocumentNumber, string AccountNumber, Briremex.Api.Domain.BankLineStatus Status, Guid? RuleId = null, string? RuleName = null, string? Text = null, Guid? PartnerId = null, decimal? ExchangeRate = null, decimal? AmountEur = null, string? ExternalId = null, string? MatchedBy = null);
