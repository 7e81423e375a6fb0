/*
 * Log of outgoing mail with no CompanyId: category, recipient, subject, an attachment flag,
 * Provider and Status texts, an optional error, and At starting at UTC now.
 */
namespace Briremex.Api.Domain;

public class MailLog
{
    public Guid Id { get; set; }
    public DateTime At { get; set; } = DateTime.UtcNow;
    public string Category { get; set; } = "";
    public string? Error { get; set; }
    public bool HasAttachment { get; set; }
    // brevo or smtp
    public string Provider { get; set; } = "";
    // sent or failed
    public string Status { get; set; } = "";
    public string Subject { get; set; } = "";
    public string To { get; set; } = "";
}
