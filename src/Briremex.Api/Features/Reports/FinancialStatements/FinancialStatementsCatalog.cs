/*
 * Describes one financial statement row, either an account row that lists its gross and correction
 * account codes or a sum row that holds plus and minus formulas, and expands such formulas into
 * single codes.
 */
namespace Briremex.Api.Features.Reports.FinancialStatements;

public sealed record FsRowDef(FsPart Part, string Number, string Mark, string Label, int Level,
    string[] Gross, string[] Correction, string? Plus, string? Minus)
{
    public static FsRowDef Acc(FsPart part, string number, string mark, string label, int level, string gross, string correction = "") =>
        new(part, number, mark, label, level, Split(gross), Split(correction), null, null);
    public static FsRowDef Sum(FsPart part, string number, string mark, string label, int level, string plus, string? minus = null) =>
        new(part, number, mark, label, level, [], [], plus, minus);
    /// <summary>
    /// Codes may be separated by commas, spaces or both, so "013, 021" gives two entries and an
    /// empty string gives an empty array.
    /// </summary>
    static string[] Split(string s) => s.Split([',', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    /// <summary>Rozbalí vzorec typu „013..015+021“ na jednotlivé kódy; rozsahy sa dopĺňajú nulami na šírku začiatku.</summary>
    public static IEnumerable<string> Expand(string formula)
    {
        if (string.IsNullOrWhiteSpace(formula)) yield break;
        foreach (var tok in formula.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var range = tok.Split("..", StringSplitOptions.TrimEntries);
            if (range.Length == 2)
            {
                int width = range[0].Length;
                // Each code is padded to the width of the range start, so "013..015" yields "013",
                // "014" and "015"; a non-numeric bound makes int.Parse throw.
                for (int n = int.Parse(range[0]); n <= int.Parse(range[1]); n++)
                    yield return n.ToString().PadLeft(width, '0');
            }
            else yield return tok;
        }
    }
    /// <summary>
    /// Acc leaves Plus null, so only rows built with a plus formula count as sums.
    /// </summary>
    public bool IsSum => Plus is not null;
}
