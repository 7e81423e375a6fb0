/*
 * Tracks a serial number or batch of a stock item: quantity, receipt date and movement, optional
 * expiry, and optional issue date, movement and document.
 */
namespace Briremex.Api.Domain;

public class StockSerial : CompanyEntity
{
    public string? BatchCode { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateOnly? ExpiresAt { get; set; }
    public DateOnly? IssuedAt { get; set; }
    public Guid? IssuedDocumentId { get; set; }
    public Guid? IssuedMovementId { get; set; }
    public string? Note { get; set; }
    public decimal Quantity { get; set; }
    public DateOnly ReceivedAt { get; set; }
    public Guid? ReceivedMovementId { get; set; }
    public string? SerialNumber { get; set; }
    public Guid StockItemId { get; set; }
}
