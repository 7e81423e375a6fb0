/*
 * Describes a business partner: codes, tax identifiers, address, contact person, email, phone and
 * web, bank accounts, e-invoicing details, and defaults such as due days and price level.
 */
namespace Briremex.Api.Domain;

public class Partner : CompanyEntity
{
    public bool AcceptsEInvoices { get; set; }
    public string? Bic { get; set; }
    public string? City { get; set; }
    public string Code { get; set; } = "";
    public string? ContactFirstName { get; set; }
    public string? ContactLastName { get; set; }
    public string Country { get; set; } = "";
    public int DefaultDueDays { get; set; }
    public string? Dic { get; set; }
    public string? Email { get; set; }
    public string? ExternalId { get; set; }
    /// <summary>
    /// Two optional IBAN fields sit side by side, each with no format check in this class.
    /// </summary>
    public string? Iban { get; set; }
    public string? Iban2 { get; set; }
    public string? IcDph { get; set; }
    public string? Ico { get; set; }
    /// <summary>
    /// New partners start active because IsActive defaults to true.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public bool IsNaturalPerson { get; set; }
    public bool IsVatPayer { get; set; }
    public long? LegacyId { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public string? PeppolId { get; set; }
    public string? Phone { get; set; }
    /// <summary>
    /// PriceLevelId is nullable, so a partner may have no price level linked.
    /// </summary>
    public Guid? PriceLevelId { get; set; }
    /// <summary>
    /// SearchKey is non-null and starts as an empty string, and nothing here derives it from the
    /// other fields.
    /// </summary>
    public string SearchKey { get; set; } = "";
    public string? ShortName { get; set; }
    public string? Street { get; set; }
    public string? Web { get; set; }
    public string? Zip { get; set; }
}
