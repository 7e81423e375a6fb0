/*
 * Carries one bank statement with its account, balances, status, lines and summary counts and
 * totals in a single positional record.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Callers may omit Warnings and PostedCount, which then default to null and zero.
/// </summary>
public record BankStatementDto(
    Guid Id,
    Guid BankAccountId,
    string BankAccountName,
    string Number,
    DateOnly StatementDate,
    decimal OpeningBalance,
    decimal ClosingBalance,
    BankStatementStatus Status,
    List<BankLineDto> Lines,
    decimal TotalIn,
    decimal TotalOut,
    int MatchedCount,
    int LineCount,
    List<string>? Warnings = null,
    int PostedCount = 0);
