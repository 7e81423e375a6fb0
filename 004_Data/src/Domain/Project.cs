namespace Briremex.Api.Domain;

public class Project : CompanyEntity
{
    public string Code { get; set; } = "";
    public DateOnly? DateFrom { get; set; }
    public DateOnly? DateTo { get; set; }
    public bool IsActive { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public Guid? PartnerId { get; set; }
    public ProjectStatus Status { get; set; }
}
