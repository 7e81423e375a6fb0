namespace Briremex.Api.Domain;

public class CostCenter : CompanyEntity
{
    public string Code { get; set; } = "";
    public bool IsActive { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
}
