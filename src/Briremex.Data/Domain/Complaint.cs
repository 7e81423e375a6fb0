/*
 * Company-scoped complaint: what was received and when, quantity, reason and a deadline, a
 * nullable resolution with its date, and optional partner, stock item, source document and credit
 * note links, each stored as an id plus a copied number or name.
 */
namespace Briremex.Api.Domain;

public class Complaint : CompanyEntity
{
    public Guid? CreditNoteId { get; set; }
    public string? CreditNoteNumber { get; set; }
    public DateOnly DeadlineAt { get; set; }
    public string ItemDescription { get; set; } = "";
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public Guid? PartnerId { get; set; }
    public string PartnerName { get; set; } = "";
    public decimal Quantity { get; set; }
    public string Reason { get; set; } = "";
    public DateOnly ReceivedAt { get; set; }
    public ComplaintResolution? Resolution { get; set; }
    public DateOnly? ResolvedAt { get; set; }
    /// <summary>
    /// Sequence and Year are ints kept next to the text Number; the type does not derive one from
    /// the others.
    /// </summary>
    public int Sequence { get; set; }
    public Guid? SourceDocumentId { get; set; }
    public string? SourceDocumentNumber { get; set; }
    public ComplaintStatus Status { get; set; }
    public Guid? StockItemId { get; set; }
    public int Year { get; set; }
}
