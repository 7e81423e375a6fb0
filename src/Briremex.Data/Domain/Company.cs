/*
 * Company-wide settings and master data in one row: identity and address, VAT and tax options,
 * default due days, invoice texts, logo bytes, integration switches and archive or delete stamps.
 * It does not derive from CompanyEntity; it has its own Id and lists its fiscal years in
 * FiscalYears, and each of those also stores a CompanyId.
 */
namespace Briremex.Api.Domain;

public class Company
{
    public Guid Id { get; set; }
    /// <summary>
    /// These initializers only set values on a Company built in code; here a new company starts as
    /// AccountingUnitType.Small with AnalyticDigits 3.
    /// </summary>
    public AccountingUnitType AccountingUnitType { get; set; } = AccountingUnitType.Small;
    public int AnalyticDigits { get; set; } = 3;
    public int AssetDepreciationMonths { get; set; }
    /// <summary>
    /// AutoPostOnIssue is an int, unlike the bool AutoStockIssueOnIssue below, so readers compare
    /// it against values rather than test it as true or false.
    /// </summary>
    public int AutoPostOnIssue { get; set; }
    public bool AutoStockIssueOnIssue { get; set; }
    public string City { get; set; } = "";
    public string Country { get; set; } = "";
    /// <summary>
    /// Currency starts as the three-letter code EUR.
    /// </summary>
    public string Currency { get; set; } = "EUR";
    public string Dic { get; set; } = "";
    public string? EInvoiceInfo { get; set; }
    public string? Email { get; set; }
    /// <summary>
    /// FiscalYearStartMonth starts at 1, and nothing in this type limits it to 1–12.
    /// </summary>
    public int FiscalYearStartMonth { get; set; } = 1;
    /// <summary>
    /// FxDiffInTaxBase starts true; every other bool switch on Company starts false.
    /// </summary>
    public bool FxDiffInTaxBase { get; set; } = true;
    public string? Iban { get; set; }
    public string? IcDph { get; set; }
    public string Ico { get; set; } = "";
    public decimal? IncomeTaxRatePercent { get; set; }
    public decimal InterestRatePerDay { get; set; }
    public string? InvoiceTextAbove { get; set; }
    public string? InvoiceTextBelow { get; set; }
    public bool IsDemo { get; set; }
    public bool IsVatPayer { get; set; }
    public int IssuedInvoiceDueDays { get; set; }
    public string LegalForm { get; set; } = "Podnikateľský subjekt";
    /// <summary>
    /// Logo holds raw image bytes, and LogoContentType is a separate nullable string; the type does
    /// not tie the two together.
    /// </summary>
    public byte[]? Logo { get; set; }
    public string? LogoContentType { get; set; }
    public bool ManualDocumentNumbers { get; set; }
    public string Name { get; set; } = "";
    public string? Phone { get; set; }
    /// <summary>
    /// ReceivedInvoiceDueDays starts at 14, while IssuedInvoiceDueDays above starts at 0.
    /// </summary>
    public int ReceivedInvoiceDueDays { get; set; } = 14;
    public string? RegisterEntry { get; set; }
    public string? Signature { get; set; }
    public string? SkNace { get; set; }
    public string Street { get; set; } = "";
    public string? TaxOfficeCode { get; set; }
    /// <summary>
    /// VatCoefficient starts at 1.0m.
    /// </summary>
    public decimal VatCoefficient { get; set; } = 1.0m;
    public bool VatOnPayment { get; set; }
    public VatPeriod VatPeriod { get; set; }
    public string? VatRegistration { get; set; }
    public string? Web { get; set; }
    public string Zip { get; set; } = "";
    public AccountingSystem AccountingSystem { get; set; }
    public Guid? OrganizationId { get; set; }
    public bool ImportEnabled { get; set; }
    public bool PayrollEnabled { get; set; }
    public string? PeppolId { get; set; }
    public TaxAdvancePeriod IncomeTaxAdvancePeriod { get; set; }
    public TaxAdvancePeriod VehicleTaxAdvancePeriod { get; set; }
    public bool IntrastatEnabled { get; set; }
    /// <summary>
    /// Both Intrastat thresholds start at 1000000m, whether or not IntrastatEnabled is set.
    /// </summary>
    public decimal IntrastatArrivalThreshold { get; set; } = 1000000m;
    public decimal IntrastatDispatchThreshold { get; set; } = 1000000m;
    public Guid? DefaultPriceLevelId { get; set; }
    /// <summary>
    /// ArchivedAt, DeletedAt and DeletedBy are all nullable; while DeletedAt is null, PurgeAfter is
    /// null too.
    /// </summary>
    public DateTime? ArchivedAt { get; set; }
    public DateTime? DeletedAt { get; set; }
    /// <summary>
    /// PurgeAfter adds 30 days to DeletedAt and keeps its time of day, so a deletion at 10:00 gives
    /// a PurgeAfter at 10:00 thirty days later.
    /// </summary>
    public string? DeletedBy { get; set; }
    // Not mapped: CompanyPurgeJob hard-deletes a company 30 days after DeletedAt.
    public DateTime? PurgeAfter => DeletedAt?.AddDays(30);
    /// <summary>
    /// FiscalYears starts as an empty list, not null, on a Company built with new.
    /// </summary>
    public List<FiscalYear> FiscalYears { get; set; } = new();
}
