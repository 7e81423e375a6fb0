/*
 * Company-scoped document row shared by every DocumentType. It holds numbering and dates, partner
 * details copied onto the document next to the optional PartnerId and Partner navigation, currency
 * and exchange rate, totals, payment and VAT state, and links to other documents. Its lines are in
 * Items and its payments in Payments. CreatedAt and UpdatedAt both start at UTC now when the
 * object is built, and nothing in the type refreshes UpdatedAt.
 */
namespace Briremex.Api.Domain;

public class Document : CompanyEntity
{
    public DateOnly? AccountingDate { get; set; }
    public Guid? CashRegisterId { get; set; }
    public string? ConstantSymbol { get; set; }
    public string? ContractNumber { get; set; }
    /// <summary>
    /// Each link to another document (ConvertedTo, CreditedDocument, PaysDocument) is a pair of a
    /// nullable id and a number string kept side by side.
    /// </summary>
    public Guid? ConvertedToId { get; set; }
    public string? ConvertedToNumber { get; set; }
    public string? CounterAccount { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public Guid? CreditedDocumentId { get; set; }
    public string? CreditedDocumentNumber { get; set; }
    /// <summary>
    /// Currency starts empty, not EUR as on Company, so a new Document has no currency until one is
    /// assigned.
    /// </summary>
    public string Currency { get; set; } = "";
    public bool CustomsConfirmed { get; set; }
    public DateOnly? DeliveryDate { get; set; }
    public string? DeliveryNoteNumber { get; set; }
    public DateOnly? DueDate { get; set; }
    public EkasaPaidBy? EkasaPaidBy { get; set; }
    public string? EkasaReceiptId { get; set; }
    public Guid? EkasaRegisterId { get; set; }
    public DateTime? EkasaSentAt { get; set; }
    /// <summary>
    /// ExchangeRate is a non-nullable decimal that starts at 0 on a new instance.
    /// </summary>
    public decimal ExchangeRate { get; set; }
    public string? ExternalNumber { get; set; }
    public string? ImportKey { get; set; }
    public string? IntrastatDeliveryTerms { get; set; }
    public bool IntrastatExcluded { get; set; }
    public string? IntrastatTransactionKind { get; set; }
    public int? IntrastatTransportMode { get; set; }
    public bool IsEkasaSummary { get; set; }
    public bool IsLocked { get; set; }
    public bool IsOpeningItem { get; set; }
    /// <summary>
    /// IsSimplifiedInvoice is a nullable bool, so it has three states: unset, true and false.
    /// </summary>
    public bool? IsSimplifiedInvoice { get; set; }
    /// <summary>
    /// IssueDate and TaxDate are required DateOnly values, while AccountingDate, DeliveryDate,
    /// DueDate, ReceivedDate and VatApplyDate may be null.
    /// </summary>
    public DateOnly IssueDate { get; set; }
    public Guid? JournalEntryId { get; set; }
    public long? LegacyId { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public Guid? OfflineLeaseId { get; set; }
    public string? OrderNumber { get; set; }
    /// <summary>
    /// PaidAmount is a stored sum held next to the Payments list; the type does not recompute it
    /// from that list.
    /// </summary>
    public decimal PaidAmount { get; set; }
    public string? PartnerCity { get; set; }
    public string? PartnerCode { get; set; }
    public string PartnerCountry { get; set; } = "";
    public string? PartnerDic { get; set; }
    public string? PartnerIcDph { get; set; }
    public string? PartnerIco { get; set; }
    public Guid? PartnerId { get; set; }
    public string? PartnerName { get; set; }
    public string? PartnerStreet { get; set; }
    public string? PartnerZip { get; set; }
    public PaymentMethod PaymentMethod { get; set; }
    public Guid? PaysDocumentId { get; set; }
    public string? PaysDocumentNumber { get; set; }
    public bool PendingIssue { get; set; }
    public string? ProvisionalRef { get; set; }
    public DateOnly? ReceivedDate { get; set; }
    /// <summary>
    /// RevaluedAt and RevaluedRate are both nullable and are set separately.
    /// </summary>
    public DateOnly? RevaluedAt { get; set; }
    public decimal? RevaluedRate { get; set; }
    /// <summary>
    /// Rounding is a separate decimal beside TotalNet, TotalVat and TotalGross; the type holds no
    /// rule linking them.
    /// </summary>
    public decimal Rounding { get; set; }
    public string SearchKey { get; set; } = "";
    public string? SpecificSymbol { get; set; }
    public DocumentStatus Status { get; set; }
    public string? SupplierIban { get; set; }
    public int? SvClosingNo { get; set; }
    public DateOnly TaxDate { get; set; }
    public string? TextAbove { get; set; }
    public string? TextBelow { get; set; }
    public decimal TotalGross { get; set; }
    public decimal TotalNet { get; set; }
    public decimal TotalVat { get; set; }
    public string? Transport { get; set; }
    public DocumentType Type { get; set; }
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public string? VariableSymbol { get; set; }
    public DateOnly? VatApplyDate { get; set; }
    public int? VatClosingNo { get; set; }
    public bool VatLocked { get; set; }
    public bool VatNotApplied { get; set; }
    public bool VatOnPayment { get; set; }
    /// <summary>
    /// Partner is an optional navigation object, while PartnerName and the other Partner fields
    /// above are copies stored on the document itself.
    /// </summary>
    public Partner? Partner { get; set; }
    /// <summary>
    /// Items and Payments start as empty lists; each DocumentItem and DocumentPayment carries the
    /// DocumentId it belongs to.
    /// </summary>
    public List<DocumentItem> Items { get; set; } = new();
    public List<DocumentPayment> Payments { get; set; } = new();
}
