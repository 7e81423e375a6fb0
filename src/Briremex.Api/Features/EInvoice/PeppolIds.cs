using System.Text.RegularExpressions;

namespace Briremex.Api.Features.EInvoice;

/// <summary>
/// Peppol identifikátor účastníka v tvare schéma:hodnota.
/// Schémy sú z PEPPOL zoznamu EAS. Predvolený identifikátor (0245 + DIČ)
/// sa odvodzuje len pre Slovensko.
/// </summary>
public static partial class PeppolIds
{
    public const string SkScheme = "0245";

    public static readonly IReadOnlySet<string> Schemes = new HashSet<string>(
        "0002 0007 0009 0060 0088 0096 0097 0106 0130 0135 0142 0151 0158 0183 0184 0188 0190 0191 0192 0195 0196 0198 0199 0200 0201 0204 0208 0209 0210 0211 0216 0218 0221 0225 0230 0235 0240 0242 0244 0245 0246 0248 9910 9913 9914 9915 9918 9919 9920 9922 9923 9924 9925 9926 9927 9928 9929 9930 9931 9932 9933 9934 9935 9936 9937 9938 9939 9940 9941 9942 9943 9944 9945 9946 9947 9948 9949 9950 9951 9952 9953 9957 9959"
            .Split(' '));

    [GeneratedRegex(@"^(\d{4}):([A-Za-z0-9\-._~+]{1,50})$")]
    private static partial Regex Shape();

    public static (string Scheme, string Value)? Parse(string? id)
    {
        if (string.IsNullOrWhiteSpace(id)) return null;
        var m = Shape().Match(id.Trim());
        // The regex accepts any four digits, so only schemes listed in Schemes pass.
        if (!m.Success || !Schemes.Contains(m.Groups[1].Value)) return null;
        var scheme = m.Groups[1].Value;
        var value = m.Groups[2].Value;
        // SK znamená slovenské subjekty → hodnota je DIČ.
        if (scheme == SkScheme && !IsSkDic(value)) return null;
        // GLN (0088) musí mať 13 číslic a platný GS1 kontrolný súčet.
        if (scheme == "0088" && (value.Length != 13 || !HasGlnChecksum(value))) return null;
        return (scheme, value);
    }

    /// Overí a normalizuje zadaný identifikátor; chybu zapíše do errors pod kľúč field.
    public static string? Normalize(string? raw, string field, IDictionary<string, string[]> errors)
    {
        if (string.IsNullOrWhiteSpace(raw)) return null;
        // Inner spaces are stripped first because the value pattern allows none, so the stored
        // result is the compact scheme:value form.
        var id = Parse(raw.Replace(" ", "").Trim());
        if (!id.HasValue)
        {
            // Overwrites any earlier error under the same field.
            errors[field] = ["Peppol identifikátor zadajte v tvare schéma:hodnota, napríklad 0245:2020123456 (schéma zo zoznamu EAS, slovenské subjekty 0245 + DIČ)."];
            return null;
        }
        return $"{id.Value.Scheme}:{id.Value.Value}";
    }

    /// GS1 mod-10 s váhami 3/1: posledná číslica dopĺňa súčet na násobok 10.
    internal static bool HasGlnChecksum(string value)
    {
        // Rejects strings too short to hold a payload digit plus a check digit. IsAsciiDigit also
        // keeps other Unicode digits out of the arithmetic.
        if (value.Length < 2 || !value.All(char.IsAsciiDigit)) return false;
        int sum = value[^1] - '0';
        int weight = 3;
        // Walks right to left from the digit before the check digit, with weights 3, 1, 3, and so
        // on. For example, "17" gives 1·3 + 7 = 10, so it is valid.
        for (int i = value.Length - 2; i >= 0; i--)
        {
            sum += (value[i] - '0') * weight;
            // Toggles the weight between 3 and 1.
            weight = 4 - weight;
        }
        return sum % 10 == 0;
    }

    /// Slovenské DIČ: presne 10 číslic.
    public static bool IsSkDic(string? dic) => dic is { Length: 10 } && dic.All(char.IsAsciiDigit);

    /// Predvolený identifikátor partnera: 0245:DIČ — iba pri slovenskom
    /// DIČ. Inak null.
    public static string? DefaultFor(string? country, string? dic)
    {
        var trimmedDic = dic?.Replace(" ", "").Trim();
        // A blank or missing country is treated as Slovakia.
        var isSk = string.IsNullOrWhiteSpace(country) || country.Trim().Equals("SK", StringComparison.OrdinalIgnoreCase);
        return isSk && IsSkDic(trimmedDic) ? $"{SkScheme}:{trimmedDic}" : null;
    }

    /// Uložený identifikátor má prednosť (neplatný dáva null);
    /// bez neho sa použije predvolený podľa krajiny a DIČ.
    public static string? Effective(string? stored, string? country, string? dic)
    {
        if (!string.IsNullOrWhiteSpace(stored))
        {
            var id = Parse(stored);
            // An invalid stored id yields null instead of falling back to the default.
            return id.HasValue ? $"{id.Value.Scheme}:{id.Value.Value}" : null;
        }
        return DefaultFor(country, dic);
    }
}
