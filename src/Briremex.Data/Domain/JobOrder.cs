/*
 * Company-scoped order with Number plus Sequence and Year; received, issued, promised and
 * completed dates; a PartnerId with a copied PartnerName; subject and defect texts; an optional
 * estimated price; net, VAT and gross totals; Status; and optional invoice and cash document
 * links. Its lines are in Lines, each carrying a JobOrderId.
 */
namespace Briremex.Api.Domain;

public class JobOrder : CompanyEntity
{
    public Guid? CashDocumentId { get; set; }
    public DateOnly? CompletedAt { get; set; }
    public string? ContactName { get; set; }
    public string? ContactPhone { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string Defect { get; set; } = "";
    public decimal? EstimatedPrice { get; set; }
    public Guid? InvoiceId { get; set; }
    public string? InvoiceNumber { get; set; }
    public DateOnly? IssuedAt { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    /// <summary>
    /// PartnerId is a non-nullable Guid here, while Complaint and Document allow it to be null.
    /// </summary>
    public Guid PartnerId { get; set; }
    public string PartnerName { get; set; } = "";
    public DateOnly? PromisedAt { get; set; }
    public DateOnly ReceivedAt { get; set; }
    public string? Resolution { get; set; }
    public int Sequence { get; set; }
    public string? SerialNumber { get; set; }
    public JobOrderStatus Status { get; set; }
    public string SubjectDescription { get; set; } = "";
    public decimal TotalGross { get; set; }
    public decimal TotalNet { get; set; }
    public decimal TotalVat { get; set; }
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public int Year { get; set; }
    public List<JobOrderLine> Lines { get; set; } = new();
}
