/*
 * A support ticket with requester details, subject, category, status and timestamps, plus one
 * saved draft reply and one scheduled reply, each held as author, body and times.
 */
namespace Briremex.Api.Domain;

public class SupportTicket
{
    /// <summary>
    /// Category is a plain string, and this class does not check it against Categories.
    /// </summary>
    public static readonly string[] Categories = ["otazka", "ine"];

    public Guid Id { get; set; }
    public string Category { get; set; } = "";
    public DateTime? ClosedAt { get; set; }
    public Guid? CompanyId { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public bool DoNotContact { get; set; }
    public string? DraftAuthor { get; set; }
    public string? DraftBody { get; set; }
    public DateTime? DraftUpdatedAt { get; set; }
    public string Email { get; set; } = "";
    public string? EmailReplyToken { get; set; }
    public string? FromName { get; set; }
    /// <summary>
    /// LastMessageAt and UpdatedAt, like CreatedAt, default to the current UTC time when the object
    /// is built.
    /// </summary>
    public DateTime LastMessageAt { get; set; } = DateTime.UtcNow;
    public Guid? OrganizationId { get; set; }
    public string Ref { get; set; } = "";
    public string? ScheduledAuthor { get; set; }
    public string? ScheduledBody { get; set; }
    public DateTime? ScheduledCreatedAt { get; set; }
    /// <summary>
    /// ScheduledDispatchToken is a guid kept beside the other scheduled fields, all nullable.
    /// </summary>
    public Guid? ScheduledDispatchToken { get; set; }
    public DateTime? ScheduledSendAt { get; set; }
    // "app" (written in the application) or "email" (arrived by inbound mail)
    public string Source { get; set; } = "app";
    // open, answered or closed
    public string Status { get; set; } = "open";
    public string Subject { get; set; } = "";
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public Guid? UserId { get; set; }
}
