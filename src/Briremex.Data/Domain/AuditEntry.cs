/*
 * One audit record naming the entity and id, the action, the Changes text and the User string of
 * its author. CompanyId may be null, At is set on creation, and OccurredAt, Origin, device session
 * and command ids are optional.
 */
namespace Briremex.Api.Domain;

public class AuditEntry
{
    public Guid Id { get; set; }
    public Guid? CompanyId { get; set; }
    public string Action { get; set; } = "";
    public DateTime At { get; set; } = DateTime.UtcNow;
    public string Changes { get; set; } = "";
    public string Entity { get; set; } = "";
    public string EntityId { get; set; } = "";
    public string? Label { get; set; }
    public string User { get; set; } = "";
    public string? Origin { get; set; }
    public Guid? DeviceSessionId { get; set; }
    public Guid? CommandId { get; set; }
    public DateTime? OccurredAt { get; set; }
}
