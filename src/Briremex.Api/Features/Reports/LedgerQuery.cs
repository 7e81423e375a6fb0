/*
 * Sums ledger lines per account into four buckets. Each line goes either to the opening balance or
 * to the movements of the period, and Opening and Closing are derived from those sums.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Reports;

internal readonly record struct AccountTurnovers(decimal OpeningDebit, decimal OpeningCredit, decimal Debit, decimal Credit)
{
    public decimal Opening => OpeningDebit - OpeningCredit;
    public decimal Closing => Opening + Debit - Credit;

    public static Dictionary<string, AccountTurnovers> ByAccount(IEnumerable<LedgerLine> lines, DateOnly from)
    {
        var result = new Dictionary<string, AccountTurnovers>();
        foreach (var line in lines)
        {
            // For an account seen for the first time, GetValueOrDefault returns an all-zero
            // struct, so its sums start at zero.
            var current = result.GetValueOrDefault(line.AccountNumber);
            // Lines dated before from, and lines in the opening period, build the opening balance.
            // For example, a debit of 100 before from and a credit of 30 within the period give
            // Opening 100 and Closing 70.
            result[line.AccountNumber] = line.Date >= from && line.Period != JournalPeriod.Opening
                ? current with { Debit = current.Debit + line.Debit, Credit = current.Credit + line.Credit }
                : current with { OpeningDebit = current.OpeningDebit + line.Debit, OpeningCredit = current.OpeningCredit + line.Credit };
        }
        return result;
    }
}
