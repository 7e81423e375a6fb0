/*
 * Holds an offset agreement with one partner, with its status, total, optional journal entry and
 * note, and the partner's name stored beside its id.
 */
namespace Briremex.Api.Domain;

public class OffsetAgreement : CompanyEntity
{
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateOnly Date { get; set; }
    public Guid? JournalEntryId { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public Guid PartnerId { get; set; }
    public string PartnerName { get; set; } = "";
    public OffsetAgreementStatus Status { get; set; }
    public decimal Total { get; set; }
    /// <summary>
    /// Lines starts as an empty list, so a newly built agreement never has a null Lines.
    /// </summary>
    public List<OffsetAgreementLine> Lines { get; set; } = new();
}
