/*
 * Holds one month's debit, credit and balance amounts as a positional record.
 */
namespace Briremex.Api.Features;

public record AccountMonthRow(string Month, decimal Debit, decimal Credit, decimal Balance);
