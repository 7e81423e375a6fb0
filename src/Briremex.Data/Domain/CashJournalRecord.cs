/*
 * Company-scoped row that ties a source record (Source plus SourceId) to an optional account, a
 * date, a number and a nullable AmountEur, with allocations kept as JSON text.
 */
namespace Briremex.Api.Domain;

public class CashJournalRecord : CompanyEntity
{
    public string Source { get; set; } = "";
    public Guid SourceId { get; set; }
    public Guid? AccountId { get; set; }
    public DateOnly Date { get; set; }
    public string Number { get; set; } = "";
    public string Description { get; set; } = "";
    public decimal? AmountEur { get; set; }
    public string AllocationsJson { get; set; } = "";
    public Guid Revision { get; set; }
}
