namespace Briremex.Api.Features;

/// <summary>Input for creating/updating a TripLog.</summary>
public record TripLogInput(
    Guid VehicleId, DateOnly Date, string FromPlace, string ToPlace,
    string Purpose, decimal DistanceKm,
    decimal? OdometerStart, decimal? OdometerEnd,
    string DriverName, bool IsPrivate, string Note);
