namespace Briremex.Api.Features;

/// <summary>Identita daňovníka do PDF přehledu.</summary>
public record VehicleTaxIdentification(string? Dic, string? IcDph, string? TaxOffice, string? Name, string? Street, string? Zip, string? City, string? Phone, string? Email);
