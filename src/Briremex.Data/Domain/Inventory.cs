/*
 * Company-scoped inventory with an AsOf date, optional start and finish dates, order, statement
 * and conclusion texts, a closed flag and SumBySynthetic. Its rows are in Items, each carrying an
 * InventoryId.
 */
namespace Briremex.Api.Domain;

public class Inventory : CompanyEntity
{
    public DateOnly AsOf { get; set; }
    public string? Commission { get; set; }
    public string? Conclusion { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateOnly? FinishedAt { get; set; }
    public bool IsClosed { get; set; }
    public string? OrderText { get; set; }
    public string? ResponsiblePerson { get; set; }
    public DateOnly? StartedAt { get; set; }
    public string? Statement { get; set; }
    public bool SumBySynthetic { get; set; }
    public string Title { get; set; } = "";
    public List<InventoryItem> Items { get; set; } = new();
}
