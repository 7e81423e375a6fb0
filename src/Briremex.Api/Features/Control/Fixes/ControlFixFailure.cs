namespace Briremex.Api.Features.Control.Fixes;

/// <summary>Finding nie został poprawiony.</summary>
public record ControlFixFailure(Guid FindingId, string Code, string DocumentNumber, string Error);
