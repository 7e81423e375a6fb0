/*
 * Row of an inventory (InventoryId), ordered by LineNo, with account number and name, BookBalance,
 * a nullable ActualBalance, State, a note and optional DetailsJson.
 */
namespace Briremex.Api.Domain;

public class InventoryItem
{
    public Guid Id { get; set; }
    public string AccountName { get; set; } = "";
    public string AccountNumber { get; set; } = "";
    public decimal? ActualBalance { get; set; }
    public decimal BookBalance { get; set; }
    public string? DetailsJson { get; set; }
    public Guid InventoryId { get; set; }
    public int LineNo { get; set; }
    public string? Note { get; set; }
    public InventoryItemState State { get; set; }
}
