/*
 * One entry in a document registry: direction, delivery method, counterparty, subject, status,
 * registration and optional resolution dates, with optional links to a partner and a document.
 */
namespace Briremex.Api.Domain;

public class RegistryRecord : CompanyEntity
{
    public string? AssignedTo { get; set; }
    public string CounterpartyName { get; set; } = "";
    public RegistryDeliveryMethod DeliveryMethod { get; set; }
    public RegistryDirection Direction { get; set; }
    public Guid? DocumentId { get; set; }
    public string? ForeignNumber { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public Guid? PartnerId { get; set; }
    public DateOnly RegisteredAt { get; set; }
    public string? RegistryMark { get; set; }
    public DateOnly? ResolvedAt { get; set; }
    /// <summary>
    /// RetentionYears is nullable, so a record may carry no retention period.
    /// </summary>
    public int? RetentionYears { get; set; }
    /// <summary>
    /// Sequence and Year are stored apart from the text Number, and this class does not derive any
    /// of them from the others.
    /// </summary>
    public int Sequence { get; set; }
    public RegistryStatus Status { get; set; }
    public string Subject { get; set; } = "";
    public string? ValueMark { get; set; }
    public int Year { get; set; }
}
