namespace Briremex.Api.Features.Interest;

/// <summary>Riadok zverejnenej referenčnej sadzby ECB.</summary>
public sealed record EcbRate(DateOnly ValidFrom, decimal Rate);
