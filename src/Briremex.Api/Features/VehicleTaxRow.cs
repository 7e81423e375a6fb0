using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Výpočet daně z motorových vozidel — jeden řádek přehledu o dani.
/// </summary>
public record VehicleTaxRow(
    Guid VehicleId,
    string Plate,
    string Name,
    string Category,
    FuelType FuelType,
    string Basis,
    decimal? AnnualRate,    // sazba za vozidlo a rok
    DateOnly? FirstRegistration,
    int Months,             // zdaňovací období v měsících (část roku)
    string Adjustment,
    bool AlternativeFuel,
    bool Exempt,
    decimal Tax,           // k poukazu v korunách
    string Warning,
    string? Annex = null,
    List<VehicleTaxPart>? Parts = null,
    DateOnly? LiabilityFrom = null,
    DateOnly? LiabilityTo = null);
