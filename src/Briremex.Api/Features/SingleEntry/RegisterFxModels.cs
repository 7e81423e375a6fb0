/*
 * Declares records for valuing a register in a currency: an input with an optional rate and native
 * balance, a quote holding those values beside a EUR book amount, and evidence pairing a quote
 * with a reversal id and submission hash.
 */
namespace Briremex.Api.Features.SingleEntry;

public sealed record RegisterFxInput(
    decimal? Rate,
    DateOnly? RateDate,
    string? RateReference,
    decimal? NativeBalance,
    string? BalanceReference);

public sealed record RegisterFxQuote(
    string Currency,
    decimal BookEur,
    decimal? NativeBalance,
    bool NeedsNativeBalance,
    decimal? Rate,
    DateOnly? RateDate,
    string? RateReference,
    string? BalanceReference,
    bool OfficialRate,
    decimal? TargetEur,
    decimal? Difference);

public sealed record RegisterFxEvidence(
    Guid ReversalId,
    RegisterFxQuote Valuation,
    string SubmissionHash);
