/*
 * An asset closing of a given Kind through ClosedThrough. It holds a total Amount over AssetCount
 * assets and the linked journal entry by id and number, with per-asset, per-year Lines.
 */
namespace Briremex.Api.Domain;

public class AssetClosing : CompanyEntity
{
    public decimal Amount { get; set; }
    public int AssetCount { get; set; }
    public DateTime? CancelledAt { get; set; }
    public DateOnly ClosedThrough { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public Guid? JournalEntryId { get; set; }
    public int? JournalEntryNumber { get; set; }
    public AssetClosingKind Kind { get; set; }
    public string? Note { get; set; }
    public List<AssetClosingLine> Lines { get; set; } = new();
}
