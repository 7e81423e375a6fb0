namespace Briremex.Api.Features.Assets;

/// <summary>
/// Reason of a disposal of a tangible asset; it decides the account that takes the
/// undepreciated residual (541 sale, 551 liquidation, 543 donation, 549 damage).
/// </summary>
public enum DisposalReason
{
    /// <summary>
    /// Implicit values 0 to 3 follow declaration order; inserting a member shifts them.
    /// </summary>
    Sale,
    Liquidation,
    Donation,
    Damage,
}
