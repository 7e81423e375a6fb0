namespace Briremex.Api.Features;

/// <summary>Preddavky na daň pre jeden druh.</summary>
public record VehicleTaxAdvances(string Kind, decimal Amount, List<DateOnly> DueDates);
