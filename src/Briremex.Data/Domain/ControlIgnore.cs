/*
 * Company-scoped ignore entry by Code with an optional EntityId; CreatedAt starts at UTC now.
 */
namespace Briremex.Api.Domain;

public class ControlIgnore : CompanyEntity
{
    public string Code { get; set; } = "";
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public Guid? EntityId { get; set; }
}
