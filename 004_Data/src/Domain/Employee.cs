namespace Briremex.Api.Domain;

public class Employee : CompanyEntity
{
    public string Code { get; set; } = "";
    public string? Email { get; set; }
    public bool IsActive { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public string? Position { get; set; }
}
