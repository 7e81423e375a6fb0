namespace Briremex.Api.Domain;

public class ControlRun : CompanyEntity
{
    public int FindingCount { get; set; }
    public DateTime RunAt { get; set; }
    public string RunBy { get; set; } = "";
    public DateOnly? From { get; set; }
    public DateOnly? To { get; set; }
    public string? Codes { get; set; }
}
