/*
 * Company-scoped number series settings per DocumentType and Year, plus a static Render that turns
 * a Format pattern into a document number. Render only formats the values the caller passes in and
 * does not read or advance NextNumber.
 */
using System.Globalization;
using System.Text;

namespace Briremex.Api.Domain;

public class NumberSeries : CompanyEntity
{
    public string? AccountNumber { get; set; }
    public string Code { get; set; } = "";
    public string? CounterPeriod { get; set; }
    public DocumentType DocumentType { get; set; }
    /// <summary>
    /// The default Format renders prefix FA, year 2030 and number 7 as FA20300007.
    /// </summary>
    public string Format { get; set; } = "{prefix}{year}{number:0000}";
    public bool IsActive { get; set; } = true;
    public bool IsDefault { get; set; }
    public string Name { get; set; } = "";
    public int NextNumber { get; set; }
    public string Prefix { get; set; } = "";
    public bool ResetMonthly { get; set; }
    public int Version { get; set; }
    public int Year { get; set; }

    /// <summary>
    /// Document number from the series pattern: {prefix}, {year}, {yy}, {month} (two digits), {m},
    /// {number} and {number:0000} (zero-padded to as many digits as zeros); any other token stays as written.
    /// </summary>
    public static string Render(string format, string prefix, int year, int month, int number)
    {
        var sb = new StringBuilder();
        var i = 0;
        while (i < format.Length)
        {
            var open = format.IndexOf('{', i);
            // With no brace left, the rest of the pattern is copied unchanged.
            if (open < 0) { sb.Append(format, i, format.Length - i); break; }
            sb.Append(format, i, open - i);
            var close = format.IndexOf('}', open);
            // A brace that is never closed is copied as written, together with the rest of the
            // pattern.
            if (close < 0) { sb.Append(format, open, format.Length - open); break; }
            // The token ends at the first '}', so "{a{year}" gives the token "a{year", which is
            // unknown and kept literally.
            var token = format[(open + 1)..close];
            // For "number:0000" the width is 11 - 7 = 4, so 7 becomes "0007". The width counts the
            // characters after the colon, whatever they are, with a minimum of 1, and PadLeft
            // never truncates, so 12345 stays "12345".
            sb.Append(token switch
            {
                "prefix" => prefix,
                "year" => year.ToString(CultureInfo.InvariantCulture),
                "yy" => (year % 100).ToString("00", CultureInfo.InvariantCulture),
                "month" => month.ToString("00", CultureInfo.InvariantCulture),
                "m" => month.ToString(CultureInfo.InvariantCulture),
                "number" => number.ToString(CultureInfo.InvariantCulture),
                _ when token.StartsWith("number:", StringComparison.Ordinal) =>
                    number.ToString(CultureInfo.InvariantCulture).PadLeft(Math.Max(1, token.Length - "number:".Length), '0'),
                _ => format[open..(close + 1)],
            });
            i = close + 1;
        }
        return sb.ToString();
    }
}
