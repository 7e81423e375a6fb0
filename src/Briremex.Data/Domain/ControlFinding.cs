/*
 * Company-scoped result row of one control run (RunId), ordered within it by SequenceNo, naming
 * the affected entity by type, optional id and document number, with severity, user-facing texts,
 * an Ignored flag and an optional FixId and FixRoute.
 */
namespace Briremex.Api.Domain;

public class ControlFinding : CompanyEntity
{
    public string Area { get; set; } = "";
    public string Code { get; set; } = "";
    public string Detail { get; set; } = "";
    public string? DocumentNumber { get; set; }
    public Guid? EntityId { get; set; }
    public string EntityType { get; set; } = "";
    public Guid? FixId { get; set; }
    public string? FixRoute { get; set; }
    public string HowItShows { get; set; } = "";
    public string HowToFix { get; set; } = "";
    public bool Ignored { get; set; }
    public Guid RunId { get; set; }
    public int SequenceNo { get; set; }
    public ControlSeverity Severity { get; set; }
    public string Title { get; set; } = "";
}
