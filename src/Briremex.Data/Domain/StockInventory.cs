/*
 * A stock count as of a date, optionally for one warehouse, with its lines, commission and
 * responsible person, a closed flag and time, and an optional adjustment movement id and number.
 */
namespace Briremex.Api.Domain;

public class StockInventory : CompanyEntity
{
    public Guid? AdjustmentMovementId { get; set; }
    public string? AdjustmentMovementNumber { get; set; }
    public DateOnly AsOf { get; set; }
    public DateTime? ClosedAt { get; set; }
    public string? Commission { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// IsClosed and ClosedAt are kept as separate fields and nothing here ties them together.
    /// </summary>
    public bool IsClosed { get; set; }
    public string? Note { get; set; }
    public string? ResponsiblePerson { get; set; }
    public string Title { get; set; } = "";
    public Guid? WarehouseId { get; set; }
    public List<StockInventoryLine> Lines { get; set; } = new();
}
