namespace Briremex.Api.Domain;

public class ControlIgnore : CompanyEntity
{
    public string Code { get; set; } = "";
    public DateTime CreatedAt { get; set; }
    public Guid? EntityId { get; set; }
}
