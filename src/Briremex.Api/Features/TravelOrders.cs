/*
 * Immutable records carry a travel order out of the API, with its trip details, vehicle and fuel
 * inputs, status, journal links, expense lines, totals and a calculation object.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Records compare by value, so two expense lines with the same five values are equal.
/// </summary>
public record TravelExpenseDto(Guid Id, TravelExpenseKind Kind, decimal Amount, string? Note, bool IsComputed);
/// <summary>
/// Record equality compares Expenses by reference, because List&lt;T&gt; does not override Equals.
/// </summary>
public record TravelOrderDto(
    Guid Id, string Number, string EmployeeName, string Purpose, string Destination,
    DateTime DepartureAt, DateTime ArrivalAt, decimal DurationHours, TravelTransport Transport,
    Guid? VehicleId, string? VehiclePlate, decimal DistanceKm, decimal ConsumptionPer100Km, decimal FuelPrice,
    decimal AdvanceAmount, TravelOrderStatus Status, int BreakfastsProvided, int LunchesProvided, int DinnersProvided,
    string? Note, DateTime? CalculatedAt, DateOnly? ApprovedOn, DateOnly? SettledOn,
    Guid? AdvanceJournalEntryId, Guid? SettlementJournalEntryId,
    List<TravelExpenseDto> Expenses, decimal TotalClaim, decimal Balance,
    TravelCalculation Calculation);
