namespace Briremex.Api.Features;

/// <summary>
/// Bank transaction matched by a bank rule.
/// </summary>
/// <param name="StatementId">Bank-statement id.</param>
/// <param name="StatementNumber">Human-readable statement number.</param>
/// <param name="LineNo">Transaction line number.</param>
/// <param name="Date">Booking date.</param>
/// <param name="Amount">Transaction amount.</param>
/// <param name="CounterpartyName">Counterparty as it appears on the statement.</param>
/// <param name="Message">Message text of the transaction.</param>
/// <param name="VariableSymbol">Variable symbol.</param>
/// <param name="ConstantSymbol">Constant symbol.</param>
/// <param name="Resolved">Whether the rule would apply to the transaction.</param>
public record BankRuleHit(
    Guid StatementId,
    string StatementNumber,
    int LineNo,
    DateOnly Date,
    decimal Amount,
    string CounterpartyName,
    string Message,
    string? VariableSymbol,
    string? ConstantSymbol,
    bool Resolved);
