/*
 * Defines a property with code, name, scope and sort order; definitions start active and may carry
 * a note.
 */
namespace Briremex.Api.Domain;

public class PropertyDefinition : CompanyEntity
{
    public string Code { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public PropertyScope Scope { get; set; }
    public int SortOrder { get; set; }
}
