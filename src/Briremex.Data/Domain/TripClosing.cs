/*
 * A trip closing through a date, optionally for one vehicle, storing trip count, total, business
 * and private kilometres, a JSON summary and an optional cancellation time.
 */
namespace Briremex.Api.Domain;

public class TripClosing : CompanyEntity
{
    public decimal BusinessKm { get; set; }
    public DateTime? CancelledAt { get; set; }
    public DateOnly ClosedThrough { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string? Note { get; set; }
    public decimal PrivateKm { get; set; }
    public string? SummaryJson { get; set; }
    public decimal TotalKm { get; set; }
    public int TripCount { get; set; }
    public DateOnly? ValidFrom { get; set; }
    public Guid? VehicleId { get; set; }
}
