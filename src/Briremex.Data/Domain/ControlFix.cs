/*
 * Company-scoped record of one applied fix: the finding and run it answers, the entity touched,
 * Before and After as text, an optional journal entry, and who fixed it and when.
 */
namespace Briremex.Api.Domain;

public class ControlFix : CompanyEntity
{
    public Guid FindingId { get; set; }
    public Guid RunId { get; set; }
    public string Code { get; set; } = "";
    public string EntityType { get; set; } = "";
    public Guid? EntityId { get; set; }
    public string? DocumentNumber { get; set; }
    public string Before { get; set; } = "";
    public string After { get; set; } = "";
    public Guid? JournalEntryId { get; set; }
    public DateTime FixedAt { get; set; }
    public string FixedBy { get; set; } = "";
}
