/*
 * Company-scoped stored file for a document: raw Content bytes (empty by default), FileName, root
 * element name, a Sha256 text, and an optional SupplierDocumentNumber and SupplierPeppolId.
 */
namespace Briremex.Api.Domain;

public class EInvoicePayload : CompanyEntity
{
    public Guid DocumentId { get; set; }
    public string FileName { get; set; } = "";
    public string RootElement { get; set; } = "";
    public string? SupplierDocumentNumber { get; set; }
    public string? SupplierPeppolId { get; set; }
    public string Sha256 { get; set; } = "";
    public byte[] Content { get; set; } = [];
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
