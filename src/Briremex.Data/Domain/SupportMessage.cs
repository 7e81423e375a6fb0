/*
 * One message in a support ticket, linked by TicketId, with author, optional email, body, an
 * internal flag and an optional emailed time.
 */
namespace Briremex.Api.Domain;

public class SupportMessage
{
    public Guid Id { get; set; }
    public string Author { get; set; } = "";
    public string? AuthorEmail { get; set; }
    public string Body { get; set; } = "";
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? EmailedAt { get; set; }
    public bool Internal { get; set; }
    public Guid TicketId { get; set; }
    // app, email, admin, assistant or note
    public string Via { get; set; } = "";
}
