/*
 * Records holding an input year with optional rates and account strings, and per-item results with
 * balances, an optional rate, revalued amount, difference and warning.
 */
namespace Briremex.Api.Features;

// ── DTOs ──────────────────────────────────────────────────────────────────────

public record FxCashInput(
    int Year,
    Dictionary<string, decimal>? Rates = null,
    string? LossAccount = null,
    string? GainAccount = null);

/// <summary>
/// The rate, revalued amount and difference are nullable, so an item can be returned without a
/// valuation.
/// </summary>
public record FxCashItem(
    string Kind,
    Guid Id,
    string Code,
    string Name,
    string Currency,
    string Account,
    decimal ForeignBalance,
    decimal BookEur,
    decimal? YearEndRate,
    decimal? RevaluedEur,
    decimal? Difference,
    string? Warning = null);
