/*
 * A dated calendar item of a company with title, kind, optional time and note, and a Done flag. It
 * also records its author, creation time and last update.
 */
namespace Briremex.Api.Domain;

public class CalendarEvent : CompanyEntity
{
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string CreatedBy { get; set; } = "";
    public DateOnly Date { get; set; }
    public bool Done { get; set; }
    public CalendarEventKind Kind { get; set; }
    public string? Note { get; set; }
    public TimeOnly? Time { get; set; }
    public string Title { get; set; } = "";
    public DateTime? UpdatedAt { get; set; }
}
