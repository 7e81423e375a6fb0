/*
 * Defines string keys for the financial-analysis report groups, plus a Groups array that fixes the
 * order in which those groups are displayed.
 */
namespace Briremex.Api.Features;

/// <summary>Výkazové okruhy finanční analýzy.</summary>
public static class FinancialAnalysis
{
    /// <summary>
    /// A key added here appears in the display order only if it is also listed in Groups.
    /// </summary>
    public const string Cash = "cash";
    public const string Receivables = "receivables";
    public const string Stock = "stock";
    public const string Fixed = "fixed";
    public const string ShortTermLiab = "shortTermLiab";
    public const string LongTermLiab = "longTermLiab";
    public const string Equity = "equity";
    public const string Revenue = "revenue";
    public const string Costs = "costs";
    /// <summary>
    /// None comes last in Groups, after Revenue and Costs.
    /// </summary>
    public const string None = "none";

    /// <summary>Pořadí zobrazení okruhů.</summary>
    public static readonly string[] Groups =
    [
        Cash, Receivables, Stock, Fixed,
        ShortTermLiab, LongTermLiab, Equity,
        Revenue, Costs, None,
    ];
}
