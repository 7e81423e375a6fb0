namespace Briremex.Api.Features;

/// <summary>Výsledok hľadania organizácie.</summary>
public record KauzisSuggestion(string? Ico, string Name, string? City);

/// <summary>Externé identifikačné údaje subjektu.</summary>
public record KauzisProfile(
    string? Ico, string Name, string? Street, string? City, string? Zip,
    string? Dic, string? IcDph, string? VatRegistration, bool? IsVatPayer,
    string? AsOf, string? ProfileUrl, string? FilingsUrl, string? BankVerificationUrl,
    bool? Active);
