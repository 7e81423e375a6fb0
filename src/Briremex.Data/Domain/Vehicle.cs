/*
 * A vehicle record: plate, brand, model, category, fuel type, consumption, starting odometer,
 * driver, business-use dates and tax data such as engine size, power, weight, axles and exemption.
 */
namespace Briremex.Api.Domain;

public class Vehicle : CompanyEntity
{
    public bool AirSuspension { get; set; }
    public bool AlternativeFuel { get; set; }
    public int? Axles { get; set; }
    public string? BodyCode { get; set; }
    public string Brand { get; set; } = "";
    public DateOnly? BusinessFrom { get; set; }
    public DateOnly? BusinessTo { get; set; }
    public string Category { get; set; } = "";
    public decimal ConsumptionPer100Km { get; set; }
    public string? DriverName { get; set; }
    public int? EngineCm3 { get; set; }
    public DateOnly? FirstRegistration { get; set; }
    public FuelType FuelType { get; set; }
    public bool IsActive { get; set; } = true;
    public bool IsCompanyCar { get; set; }
    public decimal? MaxWeightTons { get; set; }
    public string? Model { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// OdometerStart is a decimal, matching the decimal odometer readings in TripLog.
    /// </summary>
    public decimal OdometerStart { get; set; }
    public string Plate { get; set; } = "";
    public decimal? PowerKw { get; set; }
    public bool TaxExempt { get; set; }
}
