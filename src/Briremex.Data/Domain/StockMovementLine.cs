/*
 * One line of a stock movement, linked by StockMovementId and ordered by LineNo, with item,
 * quantity, unit price, value and ancillary cost.
 */
namespace Briremex.Api.Domain;

public class StockMovementLine
{
    public Guid Id { get; set; }
    public decimal AncillaryCost { get; set; }
    public int LineNo { get; set; }
    public decimal Quantity { get; set; }
    public Guid StockItemId { get; set; }
    public Guid StockMovementId { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal Value { get; set; }
}
