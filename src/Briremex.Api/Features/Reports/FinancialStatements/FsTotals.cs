/*
 * Carries financial statement totals, profit from both statements, their difference and two check
 * flags.
 */
namespace Briremex.Api.Features.Reports.FinancialStatements;

public sealed record FsTotals(
    decimal Assets,
    decimal Liabilities,
    decimal ProfitBalanceSheet,
    decimal ProfitIncomeStatement,
    decimal ProfitDifference,
    bool Balanced,
    bool ProfitMatches);
