using Briremex.Api.Domain;
using Briremex.Api.Features;

namespace Briremex.Api.Features;

/// <summary>Input for creating/updating a Vehicle.</summary>
public record VehicleInput(
    string Plate, string Brand, string Model,
    FuelType FuelType, decimal ConsumptionPer100Km, bool IsCompanyCar,
    string DriverName, decimal OdometerStart, bool IsActive, string Note,
    string? Category = null, int? EngineCm3 = null, decimal? MaxWeightTons = null,
    int? Axles = null, DateOnly? FirstRegistration = null, bool AlternativeFuel = false,
    bool TaxExempt = false, DateOnly? BusinessFrom = null, DateOnly? BusinessTo = null,
    string? BodyCode = null, bool AirSuspension = false, decimal? PowerKw = null);
