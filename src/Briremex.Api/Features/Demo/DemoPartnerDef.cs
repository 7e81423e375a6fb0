namespace Briremex.Api.Features.Demo;

/// <summary>Definícia ukážkového partnera.</summary>
/// <param name="DueDays">Splatnosť v dňoch od vystavenia.</param>
/// <param name="Pay">Ako partner v ukážke platí faktúry.</param>
public sealed record DemoPartnerDef(string Name, string Street, string City, string Zip,
string Ico, string IcDph, string Country = "SK", bool NaturalPerson = false, int DueDays = 14, DemoPayStyle Pay = DemoPayStyle.OnTime)
{ public string Dic => NaturalPerson ? "10" + Ico : "20" + Ico;
/// <summary>Ukážkový IBAN odvodený z IČO pre slovenských partnerov, pre cudzie krajiny null.</summary>
public string? Iban => Country == "SK" ? "SK" + Ico[^2..] + "1100000000" + Ico + "00" : null; }
