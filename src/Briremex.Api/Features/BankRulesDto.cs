/*
 * Immutable records carry bank rule data between callers: an input shape whose trailing text,
 * partner and note default to null, a read shape with display names, and a result pairing a count
 * with a statement.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public sealed record BankRulesAppliedResult(
    int Applied,
    BankStatementDto Statement);

public record BankRuleInput(
    string Name,
    bool IsActive,
    int SequenceNo,
    Guid? BankAccountId,
    BankRuleField Field,
    BankRuleOperator Operator,
    string Value,
    BankRuleDirection Direction,
    string AccountNumber,
    string? Text = null,
    Guid? PartnerId = null,
    string? Note = null);

/// <summary>
/// Repeats BankRuleInput's fields in the same order and adds Id plus nullable BankAccountName,
/// AccountName and PartnerName beside the values they describe; unlike the input, Text, PartnerId
/// and Note have no defaults.
/// </summary>
public record BankRuleDto(
    Guid Id,
    string Name,
    bool IsActive,
    int SequenceNo,
    Guid? BankAccountId,
    string? BankAccountName,
    BankRuleField Field,
    BankRuleOperator Operator,
    string Value,
    BankRuleDirection Direction,
    string AccountNumber,
    string? AccountName,
    string? Text,
    Guid? PartnerId,
    string? PartnerName,
    string? Note);
