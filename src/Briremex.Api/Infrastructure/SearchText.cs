using System.Globalization;
using System.Text;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// Diacritic-agnostic text normalization. A letter such as "č" decomposes under FormD into
/// the base letter plus a combining mark (category Mn); those nonspacing marks are dropped,
/// the rest is lower-cased, recomposed and trimmed.
/// </summary>
public static class SearchText
{
    public static string Normalize(string? s)
    {
        // Null, empty and whitespace-only input all give "".
        if (string.IsNullOrWhiteSpace(s)) return "";
        var fd = s.Normalize(NormalizationForm.FormD);
        var sb = new StringBuilder(fd.Length);
        // Under FormD, "Č" becomes "C" plus a combining caron. The caron is dropped and "C" is
        // lower-cased to "c".
        foreach (var c in fd)
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                sb.Append(char.ToLowerInvariant(c));
        // Trimming happens last, so "  Čaj " yields "caj".
        return sb.ToString().Normalize(NormalizationForm.FormC).Trim();
    }

    /// <summary>Simple uniqueness key for a multi-part name (partner / branch / address):
    /// diacritic- and case-blind, so an accent can't create a "new" duplicate.
    /// Nulls and blanks are ignored.</summary>
    public static string Key(params string?[] parts) =>
        Normalize(string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p))));
}
