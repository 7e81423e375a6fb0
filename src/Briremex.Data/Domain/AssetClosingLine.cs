/*
 * One asset's amount for one year within the closing named by AssetClosingId.
 */
namespace Briremex.Api.Domain;

public class AssetClosingLine
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public Guid AssetClosingId { get; set; }
    public Guid AssetId { get; set; }
    public int Year { get; set; }
}
