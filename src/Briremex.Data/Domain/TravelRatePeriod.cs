/*
 * Rates valid from a date: three meal allowance bands and per-kilometre rates for cars and
 * motorcycles, with their source.
 */
namespace Briremex.Api.Domain;

public class TravelRatePeriod : CompanyEntity
{
    public decimal MealAllowance12To18 { get; set; }
    public decimal MealAllowance5To12 { get; set; }
    public decimal MealAllowanceOver18 { get; set; }
    public string Source { get; set; } = "";
    public DateOnly ValidFrom { get; set; }
    public decimal VehicleRatePerKmCar { get; set; }
    public decimal VehicleRatePerKmMotorcycle { get; set; }
}
