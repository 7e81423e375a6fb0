/*
 * Positional records carrying an account's yearly balances with monthly rows, an opening-balance
 * input, and balance and income statement keys with their selectable options.
 */
namespace Briremex.Api.Features;

/// <summary>
/// Record equality compares Months by list reference, so two results holding equal rows are still
/// unequal.
/// </summary>
public record AccountBalancesResult(
    int Year,
    DateOnly From,
    DateOnly To,
    decimal OpeningDebit,
    decimal OpeningCredit,
    decimal Opening,
    List<AccountMonthRow> Months,
    decimal TurnoverDebit,
    decimal TurnoverCredit,
    decimal Closing,
    bool HasOpeningEntry);

public record OpeningBalanceInput(int Year, decimal Debit, decimal Credit);

public record AccountStatementsResult(
    string BalanceKey,
    string BalanceDefaultKey,
    string IncomeKey,
    string IncomeDefaultKey,
    List<AccountStatementOption> BalanceOptions,
    List<AccountStatementOption> IncomeOptions);

public record AccountStatementOption(
    string Key,
    string Code,
    string Label,
    string Side);
