using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Travel order list item as rendered in panel.</summary>
public record TravelOrderListDto(
    Guid Id,
    string Number,
    string EmployeeName,
    string Purpose,
    string Destination,
    DateTime DepartureAt,
    DateTime ArrivalAt,
    TravelTransport Transport,
    string? VehiclePlate,
    decimal DistanceKm,
    decimal AdvanceAmount,
    decimal MealAllowance,
    decimal Compensation,
    decimal TotalClaim,
    TravelOrderStatus Status,
    DateOnly? SettledOn);

/// <summary>Approve input — decision date and optional payment from cash register.</summary>
public record TravelApproveInput(DateOnly? Date, Guid? CashRegisterId = null);

/// <summary>Settle input — decision date.</summary>
public record TravelSettleInput(DateOnly? Date);
