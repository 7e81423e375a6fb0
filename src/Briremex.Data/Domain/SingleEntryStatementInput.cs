/*
 * Stores one year's statement input as JSON text with a revision guid.
 */
namespace Briremex.Api.Domain;

public class SingleEntryStatementInput : CompanyEntity
{
    public int Year { get; set; }
    public string DataJson { get; set; } = "";
    public Guid Revision { get; set; }
}
