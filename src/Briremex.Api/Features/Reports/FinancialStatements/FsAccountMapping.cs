namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>
/// Záznam o tom, kam (část, řádek a sloupec) účet šel.
/// </summary>
public sealed record FsAccountMapping(
    string Account,
    string Name,
    decimal Balance,
    string Part,
    string Row,
    string RowLabel,
    string Column);
