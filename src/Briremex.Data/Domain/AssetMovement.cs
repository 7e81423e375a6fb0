/*
 * A dated movement of an asset with a type, amount and text. It has an optional document number
 * and journal entry link, and a Generated flag.
 */
namespace Briremex.Api.Domain;

public class AssetMovement
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public Guid AssetId { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateOnly Date { get; set; }
    public string? DocumentNumber { get; set; }
    public bool Generated { get; set; }
    public Guid? JournalEntryId { get; set; }
    public string Text { get; set; } = "";
    public AssetMovementType Type { get; set; }
}
