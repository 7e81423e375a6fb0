/*
 * Declares immutable records for losses and credits carried forward by origin year, for losses
 * applied, and for loss entries.
 */
namespace Briremex.Api.Features;

public record LossCarry(int OriginYear, decimal Amount, decimal Remaining);

public record LossApplied(int OriginYear, decimal Amount);

public record CreditCarry(int OriginYear, decimal Amount, decimal Remaining);

public record IncomeTaxLossInput(int Year, decimal Amount, string Note);
