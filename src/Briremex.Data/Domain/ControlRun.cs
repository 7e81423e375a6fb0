namespace Briremex.Api.Domain;

/// <summary>
/// Codes is stored as one string, and From and To are both optional bounds.
/// </summary>
public class ControlRun : CompanyEntity
{
    // The run's findings take its id before it is added (ControlEndpoints.RunAsync).
    public ControlRun() => Id = Guid.NewGuid();

    public int FindingCount { get; set; }
    public DateTime RunAt { get; set; }
    public string RunBy { get; set; } = "";
    public DateOnly? From { get; set; }
    public DateOnly? To { get; set; }
    public string? Codes { get; set; }
}
