using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Podsumowanie przejazdów jednego pojazdu (kilometry służbowe i prywatne, stan licznika).</summary>
public record TripSummaryRow(
    Guid VehicleId, string Plate, string Vehicle, int Trips,
    decimal TotalKm, decimal BusinessKm, decimal PrivateKm,
    decimal? OdometerFrom, decimal? OdometerTo);
