namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>
/// Zostavená účtovná závierka (súvaha a výkaz ziskov a strát) za účtovný rok
/// v štruktúre vzoru <see cref="Set"/>; výsledok <see cref="FinancialStatementsBuilder.BuildAsync"/>.
/// </summary>
public sealed record FinancialStatements(
    int Year, DateOnly From, DateOnly To,
    DateOnly PreviousFrom, DateOnly PreviousTo, bool PreviousPeriodExists,
    string Set, string SetLabel, string FormBalance, string FormIncome, string FormCode,
    string Rounding, FsCompany Company,
    List<FsRowValue> Assets, List<FsRowValue> Liabilities, List<FsRowValue> Income,
    List<FsCheck> Checks, FsTotals Totals, List<FsAccountMapping> Unmapped);
