using Briremex.Api.Domain;

namespace Briremex.Api.Features.Bank.Feed;

/// <summary>A single transaction line of a bank statement source.
/// <see cref="MatchedDocumentImportKey"/> optionally names the imported document the
/// line belongs to.</summary>
public sealed record BankFeedLine(
    string ExternalId,
    string AccountIban,
    string Currency,
    DateOnly Date,
    decimal Amount,
    string CounterpartyName,
    string CounterpartyIban,
    string VariableSymbol,
    string SpecificSymbol,
    string Message,
    string? MatchedDocumentImportKey = null,
    bool Ignored = false);

/// <summary>Outcome of a bank statement import.</summary>
public sealed record BankFeedImportResult(int Statements, int Lines, int Matched, int Unmatched,
    int Posted, IReadOnlyList<string> Errors, IReadOnlyList<string> Messages, int Adopted = 0);
