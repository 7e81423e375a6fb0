/*
 * A named price level with a code, kind, percent and active and default flags; new levels start
 * active.
 */
namespace Briremex.Api.Domain;

public class PriceLevel : CompanyEntity
{
    public string Code { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public bool IsDefault { get; set; }
    public PriceLevelKind Kind { get; set; }
    public string Name { get; set; } = "";
    public decimal Percent { get; set; }
}
