/*
 * Fiscal year row tied to a company by CompanyId, with a From–To range, a Year number, a closed
 * flag, and optional carry-over and year-end stamps.
 */
namespace Briremex.Api.Domain;

public class FiscalYear
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public DateTime? CarriedOverAt { get; set; }
    public string? CarryOverProtocol { get; set; }
    public DateOnly From { get; set; }
    public bool IsClosed { get; set; }
    public DateOnly To { get; set; }
    public int Year { get; set; }
    public DateTime? YearEndClosedAt { get; set; }
}
