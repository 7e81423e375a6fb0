using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Podsumowanie przejazdów jednego pojazdu (kilometry służbowe i prywatne, stan licznika).</summary>
public record TripSummaryRow(
    Guid VehicleId, string Plate, string Vehicle, int Trips,
    decimal TotalKm, decimal BusinessKm, decimal PrivateKm,
    decimal? OdometerFrom, decimal? OdometerTo);

/// <summary>Pozycja wydatku delegacji.</summary>
public record TravelExpenseInput(
    Guid? Id, TravelExpenseKind Kind, decimal Amount, string Note);

/// <summary>Dane polecenia wyjazdu służbowego wraz z wydatkami.</summary>
public record TravelOrderInput(
    string EmployeeName, string Purpose, string Destination,
    DateTime DepartureAt, DateTime ArrivalAt,
    TravelTransport Transport, Guid? VehicleId,
    decimal DistanceKm, decimal ConsumptionPer100Km, decimal FuelPrice, decimal AdvanceAmount,
    int BreakfastsProvided, int LunchesProvided, int DinnersProvided,
    string Note, List<TravelExpenseInput> Expenses);
