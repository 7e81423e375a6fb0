namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>
/// Údaje o účetní jednotce pro účetní závěrku.
/// </summary>
public sealed record FsCompany(
    string Name,
    string Ico,
    string Dic,
    string SkNace,
    string Street,
    string City,
    string Zip,
    string RegisterEntry,
    string Phone,
    string Email,
    string UnitType,
    string LegalForm);
