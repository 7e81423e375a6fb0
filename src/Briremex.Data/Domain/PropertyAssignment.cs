/*
 * Links one property definition to a target id within a given scope.
 */
namespace Briremex.Api.Domain;

public class PropertyAssignment : CompanyEntity
{
    public Guid PropertyId { get; set; }
    public PropertyScope Scope { get; set; }
    public Guid TargetId { get; set; }
}
