/*
 * Immutable records that carry one statement row's amounts and one coded check with its severity.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>
/// Gross and Correction are nullable, while Current and Previous always hold a value.
/// </summary>
public sealed record FsRowValue(
    string Number, string Mark, string Label, int Level, bool IsSum,
    decimal? Gross, decimal? Correction, decimal Current, decimal Previous);

public sealed record FsCheck(string Code, string Severity, string Message);
