/*
 * A named template whose Items list holds its split items; new templates start active with an
 * empty list.
 */
namespace Briremex.Api.Domain;

public class SzcpTemplate : CompanyEntity
{
    public string Code { get; set; } = "";
    public bool IsActive { get; set; } = true;
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public List<SzcpTemplateItem> Items { get; set; } = new();
}
