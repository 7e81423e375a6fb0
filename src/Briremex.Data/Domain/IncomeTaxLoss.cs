/*
 * Company-scoped loss Amount for a Year with an optional note.
 */
namespace Briremex.Api.Domain;

public class IncomeTaxLoss : CompanyEntity
{
    public int Year { get; set; }
    public decimal Amount { get; set; }
    public string? Note { get; set; }
}
