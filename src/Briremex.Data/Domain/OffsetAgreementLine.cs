/*
 * One document in an offset agreement, linked by AgreementId, with the offset amount, its side and
 * the document's number, type, due date and outstanding sum.
 */
namespace Briremex.Api.Domain;

public class OffsetAgreementLine
{
    public Guid Id { get; set; }
    public Guid AgreementId { get; set; }
    public decimal Amount { get; set; }
    public Guid DocumentId { get; set; }
    public string DocumentNumber { get; set; } = "";
    public DocumentType DocumentType { get; set; }
    public DateOnly? DueDate { get; set; }
    public decimal Outstanding { get; set; }
    public OffsetSide Side { get; set; }
}
