/*
 * Company-scoped record of one email sent for a document (DocumentId): recipients, subject,
 * attachment name, Kind, a free-text Status and an optional Error.
 */
namespace Briremex.Api.Domain;

public class DocumentEmailLog : CompanyEntity
{
    public string? AttachmentName { get; set; }
    public string? Cc { get; set; }
    public Guid DocumentId { get; set; }
    public string? Error { get; set; }
    public EmailTargetKind Kind { get; set; }
    public DateTime SentAt { get; set; }
    public string Status { get; set; } = "";
    public string Subject { get; set; } = "";
    public string To { get; set; } = "";
}
