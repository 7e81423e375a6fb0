/*
 * One trip of a vehicle: date, route, purpose, driver, odometer readings, distance and a private
 * flag.
 */
namespace Briremex.Api.Domain;

public class TripLog : CompanyEntity
{
    public DateOnly Date { get; set; }
    /// <summary>
    /// DistanceKm is stored apart from the odometer readings and is not derived from them here.
    /// </summary>
    public decimal DistanceKm { get; set; }
    public string? DriverName { get; set; }
    public string FromPlace { get; set; } = "";
    public bool IsPrivate { get; set; }
    public string? Note { get; set; }
    public decimal OdometerEnd { get; set; }
    public decimal OdometerStart { get; set; }
    public string Purpose { get; set; } = "";
    public string ToPlace { get; set; } = "";
    public Guid VehicleId { get; set; }
}
