/*
 * Result shapes for year-end checks of one fiscal year: each check's outcome, plus overall Ok and
 * error and warning counts.
 */
namespace Briremex.Api.Features.Closings;

public sealed record YearEndCheck(
    string Code,
    string Title,
    string Severity,
    bool Ok,
    string Detail,
    string? FixRoute,
    int Count);

public sealed record YearEndChecksResult(
    int Year,
    DateOnly From,
    DateOnly To,
    bool Ok,
    int Errors,
    int Warnings,
    IReadOnlyList<YearEndCheck> Checks);
