namespace Briremex.Api.Features.Filing;

/// <summary>
/// Kód SK NACE Rev. 2 v tvare, ktorý používajú tlačivá DPPO a DPFO (políčka k1 – k3):
/// päť číslic, z nich prvé dve sú oddiel klasifikácie.
/// </summary>
public static class CorporateTaxNace
{
    /// <summary>Oddiely SK NACE Rev. 2 (sekcie A – U).</summary>
    public static readonly IReadOnlySet<string> Divisions = new HashSet<string>(StringComparer.Ordinal)
    {
        "01", "02", "03", "05", "06", "07", "08", "09",
        "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20", "21", "22", "23", "24", "25",
        "26", "27", "28", "29", "30", "31", "32", "33", "35", "36", "37", "38", "39", "41", "42", "43",
        "45", "46", "47", "49", "50", "51", "52", "53", "55", "56", "58", "59", "60", "61", "62", "63",
        "64", "65", "66", "68", "69", "70", "71", "72", "73", "74", "75", "77", "78", "79", "80", "81",
        "82", "84", "85", "86", "87", "88", "90", "91", "92", "93", "94", "95", "96", "97", "98", "99",
    };

    /// <summary>Kódy, ktoré tlačivo prijme (<c>Codes.Contains(kód)</c>).</summary>
    public static readonly CodeSet Codes = new();

    /// <summary>
    /// Contains accepts only exactly five ASCII digits whose first two are a listed division. Dots
    /// and spaces must be stripped first, so "62.01" fails, and "00123" fails because "00" is not
    /// listed. Null or empty input returns false.
    /// </summary>
    public sealed class CodeSet
    {
        /// <summary>Päť číslic bez oddeľovačov v oddiele SK NACE Rev. 2.</summary>
        public bool Contains(string? code) =>
            code is { Length: 5 } && code.All(char.IsAsciiDigit) && Divisions.Contains(code[..2]);
    }
}
