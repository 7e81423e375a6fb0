/*
 * One item line of a stock inventory, linked by StockInventoryId and ordered by LineNo, with code,
 * name and unit, book quantity and average price.
 */
namespace Briremex.Api.Domain;

public class StockInventoryLine
{
    public Guid Id { get; set; }
    /// <summary>
    /// ActualQuantity is nullable, so a line with no actual quantity can be told apart from one
    /// recorded as zero.
    /// </summary>
    public decimal? ActualQuantity { get; set; }
    public decimal AvgPrice { get; set; }
    public decimal BookQuantity { get; set; }
    public string Code { get; set; } = "";
    public int LineNo { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public Guid StockInventoryId { get; set; }
    public Guid StockItemId { get; set; }
    public string Unit { get; set; } = "";
}
