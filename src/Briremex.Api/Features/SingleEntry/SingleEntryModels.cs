/*
 * Defines records for a journal query result: a date range, opening and closing balances, rows,
 * categories, accounts, warnings and totals.
 */
namespace Briremex.Api.Features.SingleEntry;

public record JournalResult(
    DateOnly From,
    DateOnly To,
    JournalBalance Opening,
    JournalBalance Closing,
    List<JournalRow> Rows,
    List<JournalRow> Openings,
    JournalCategory[] Categories,
    List<JournalAccount> Accounts,
    List<string> Warnings,
    JournalTotals Totals);

/// <summary>
/// The last two parameters default to null, so callers may leave them out, and AccountId and
/// AmountEur may also be null.
/// </summary>
public record JournalRow(
    Guid Id,
    string Source,
    DateOnly Date,
    string Number,
    string Description,
    Guid? AccountId,
    string? AccountName,
    decimal? AmountEur,
    List<JournalAllocation> Allocations,
    bool Classified,
    Guid? Revision,
    JournalBalance Balance,
    decimal? AccountBalance = null,
    List<JournalAllocation>? EffectiveAllocations = null);
