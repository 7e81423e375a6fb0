/*
 * Company-scoped Rate for one Currency on one Date, with a Source text.
 */
namespace Briremex.Api.Domain;

public class ExchangeRate : CompanyEntity
{
    public string Currency { get; set; } = "";
    public DateOnly Date { get; set; }
    public decimal Rate { get; set; }
    public string Source { get; set; } = "";
}
