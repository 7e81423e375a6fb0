using Briremex.Api.Domain;

namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>
/// Šablóna účtovnej závierky: kódy formulárov, typ a verzia XSD a riadky súvahy (aktíva, pasíva)
/// a výkazu ziskov a strát.
/// </summary>
public sealed record FsTemplate(
    StatementSet Set,
    string FormBalance, string FormIncome, string FormCode,
    string XsdTyp, string XsdVersion,
    IReadOnlyList<FsRowDef> Assets, IReadOnlyList<FsRowDef> Liabilities, IReadOnlyList<FsRowDef> Income)
{
    /// <summary>
    /// Row numbers repeat across parts. In MÚJ both assets and income have a row 01, so rows taken
    /// from All can only be told apart by their part.
    /// </summary>
    public IEnumerable<FsRowDef> All => Assets.Concat(Liabilities).Concat(Income);

    /// <summary>Riadky danej časti výkazu (aktíva, pasíva, výkaz ziskov a strát).</summary>
    public IReadOnlyList<FsRowDef> Rows(FsPart part) => part switch
    {
        FsPart.Assets => Assets, FsPart.Liabilities => Liabilities, _ => Income,
    };

    /// <summary>
    /// Throws if the part has no row with that number. Numbers match as exact strings, so "1" never
    /// finds "01".
    /// </summary>
    public FsRowDef Row(FsPart part, string number) => Rows(part).First(r => r.Number == number);

    /// <summary>Riadky, do ktorých zapadá agregovaný zisk/strata: MÚJ = 33/38, POD = 100/61.</summary>
    public string ProfitRowBalance => Set == StatementSet.MUJ ? "33" : "100";
    public string ProfitRowIncome => Set == StatementSet.MUJ ? "38" : "61";

    /// <summary>Súčtové riadky aktív a pasív: MÚJ = 01/24, POD = 001/079.</summary>
    public string TotalAssetsRow => Set == StatementSet.MUJ ? "01" : "001";
    public string TotalLiabilitiesRow => Set == StatementSet.MUJ ? "24" : "079";

    /// <summary>
    /// Every set other than MUJ gets the POD template, and only Micro units map to MUJ.
    /// </summary>
    public static FsTemplate For(StatementSet set) => set == StatementSet.MUJ ? UcMuj.Template : UcPod.Template;
    public static StatementSet SetFor(AccountingUnitType unitType) =>
        unitType == AccountingUnitType.Micro ? StatementSet.MUJ : StatementSet.POD;
}
