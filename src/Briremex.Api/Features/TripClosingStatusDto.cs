/*
 * Immutable record grouping trip-closing data; Vehicles stays null unless supplied.
 */
namespace Briremex.Api.Features;

public record TripClosingStatusDto(
    DateOnly? LockedThrough,
    DateOnly NextDate,
    List<TripClosingDto> Closings,
    List<TripClosingVehicleDto>? Vehicles = null);
