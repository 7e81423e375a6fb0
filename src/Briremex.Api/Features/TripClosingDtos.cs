namespace Briremex.Api.Features;

using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;

/// <summary>Request body: close the books for an administration through a date.</summary>
/// <param name="VehicleId">Optional; restricts the close to one vehicle.</param>
public record TripClosingInput(DateOnly ClosedThrough, string? Note = null, Guid? VehicleId = null);

/// <summary>The effect of a prospective close: the trips and km it would cover.</summary>
public record TripClosingPreviewDto(
    DateOnly ClosedThrough, int TripCount, decimal TotalKm, decimal BusinessKm, decimal PrivateKm,
    List<TripSummaryRow> Vehicles, Guid? VehicleId = null, string? Plate = null, DateOnly? ValidFrom = null);

/// <summary>One administration closure: what was covered, its km, and when it was cancelled, if at all.</summary>
public record TripClosingDto(
    Guid Id, DateOnly ClosedThrough, DateTime CreatedAt, DateTime? CancelledAt, string? Note,
    int TripCount, decimal TotalKm, decimal BusinessKm, decimal PrivateKm, List<TripSummaryRow> Vehicles,
    Guid? VehicleId = null, string? Plate = null, DateOnly? ValidFrom = null);

/// <summary>
/// One fleet row for the close dialog: the vehicle, how far it's locked, and the next date it can be closed to.
/// </summary>
public record TripClosingVehicleDto(
    Guid VehicleId, string Plate, string Vehicle, DateOnly? LockedThrough, DateOnly NextDate, bool IsActive);
