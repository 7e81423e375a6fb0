/*
 * Extends SzcpEntity with an optional date range, partner and status.
 */
namespace Briremex.Api.Domain;

public class Project : SzcpEntity
{
    public DateOnly? DateFrom { get; set; }
    public DateOnly? DateTo { get; set; }
    public Guid? PartnerId { get; set; }
    public ProjectStatus Status { get; set; }
}
