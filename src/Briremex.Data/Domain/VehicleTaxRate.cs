/*
 * One annual tax rate row for a vehicle kind and axle count, bounded by UpTo and ordered by
 * SortOrder.
 */
namespace Briremex.Api.Domain;

public class VehicleTaxRate : CompanyEntity
{
    public decimal AnnualRate { get; set; }
    public int Axles { get; set; }
    public VehicleTaxKind Kind { get; set; }
    public int SortOrder { get; set; }
    public decimal UpTo { get; set; }
}
