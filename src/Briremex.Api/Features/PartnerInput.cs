namespace Briremex.Api.Features;

/// <summary>Reusable partner fields (no Id).</summary>
public record PartnerInput(
    string Code, string Name,
    string Ico, string Dic, string IcDph,
    string Street, string City, string Zip, string Country,
    string Email, string Phone, string Iban,
    int DefaultDueDays, string Note, bool IsActive = true,
    string? ShortName = null, bool? IsVatPayer = null, bool IsNaturalPerson = false,
    string? ContactFirstName = null, string? ContactLastName = null,
    string? Web = null, string? Iban2 = null, string? Bic = null,
    System.Guid? PriceLevelId = null,
    string? PeppolId = null,
    bool? AcceptsEInvoices = null);
