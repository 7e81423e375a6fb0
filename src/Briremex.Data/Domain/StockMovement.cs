/*
 * A stock movement for one warehouse: type, status, date, optional partner, linked document and
 * journal entry, total value, ancillary costs and its lines.
 */
namespace Briremex.Api.Domain;

public class StockMovement : CompanyEntity
{
    public decimal AncillaryCosts { get; set; }
    /// <summary>
    /// CreatedAt is set to the current UTC time when the object is built, separate from the
    /// business Date.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateOnly Date { get; set; }
    public string? DeliveryNote { get; set; }
    public Guid? DocumentId { get; set; }
    public string? DocumentNumber { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? IssuedBy { get; set; }
    public Guid? JournalEntryId { get; set; }
    /// <summary>
    /// Kind is a free text string kept alongside the Type enum.
    /// </summary>
    public string? Kind { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public Guid? PartnerId { get; set; }
    public string? PartnerName { get; set; }
    public StockMovementStatus Status { get; set; }
    public decimal TotalValue { get; set; }
    public StockMovementType Type { get; set; }
    public Guid WarehouseId { get; set; }
    public List<StockMovementLine> Lines { get; set; } = new();
}
