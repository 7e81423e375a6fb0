/*
 * Profile built by KauzisClient.ProfileAsync; nullable members are null when the register gave no
 * usable or conclusive value.
 */
namespace Briremex.Api.Features;

public sealed record KauzisProfile(
    string Ico, string Name, string? Address, string? City, string? PostalCode,
    string? TaxId, string? VatNumber, string? VatProvision, bool? VatPayer,
    string? VatDate, string RegisterUrl, string FinancialStatementsUrl,
    string? VatVerificationUrl, bool? Active);
