/*
 * Immutable record that holds a taxpayer's identification, registration and contact details, all
 * as strings.
 */
namespace Briremex.Api.Features;

public record IncomeTaxIdentification(string Dic, string Ico, string IcDph, string TaxOffice, string Name, string LegalForm, string SkNace, string Street, string Zip, string City, string Phone, string Email);
