/*
 * A closed VAT period: output and input VAT, liability, document count, control and return data as
 * JSON, and a transfer posting with account, amount and entry.
 */
namespace Briremex.Api.Domain;

public class VatClosing : CompanyEntity
{
    public DateTime? CancelledAt { get; set; }
    public DateOnly ClosedAt { get; set; }
    public string ClosedBy { get; set; } = "";
    public string? ControlJson { get; set; }
    public int DocumentCount { get; set; }
    public decimal InputVat { get; set; }
    /// <summary>
    /// IsCancelled and CancelledAt, like IsLocked, are kept as separate fields that this class does
    /// not tie together.
    /// </summary>
    public bool IsCancelled { get; set; }
    public bool IsLocked { get; set; }
    public decimal Liability { get; set; }
    public string? Note { get; set; }
    public decimal OutputVat { get; set; }
    public DateOnly PeriodFrom { get; set; }
    public DateOnly PeriodTo { get; set; }
    public string? ReturnJson { get; set; }
    public int SequenceNo { get; set; }
    public string? TransferAccount { get; set; }
    public decimal TransferAmount { get; set; }
    public Guid? TransferEntryId { get; set; }
    public int? TransferEntryNumber { get; set; }
}
