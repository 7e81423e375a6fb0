/*
 * Computes VAT filing periods, monthly or quarterly, as inclusive date pairs and reads them from
 * text or query strings. StartOf snaps a date back to its period start, and StartingAt extends a
 * start to the day before the next period; the other range helpers combine these two. FromRequest
 * and TryParse turn caller input into such ranges, and OfCompanyAsync supplies the company's
 * period kind.
 */
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Vat;

public static class VatPeriods
{
    public static int MonthsOf(VatPeriod period) => period == VatPeriod.Quarterly ? 3 : 1;

    /// <summary>
    /// Quarter start month is (month - 1) / 3 * 3 + 1; for May: 4 / 3 = 1, then 1 * 3 + 1 = 4,
    /// giving April 1.
    /// </summary>
    public static DateOnly StartOf(VatPeriod period, DateOnly date) => period == VatPeriod.Quarterly
        ? new DateOnly(date.Year, (date.Month - 1) / 3 * 3 + 1, 1)
        : new DateOnly(date.Year, date.Month, 1);

    public static (DateOnly from, DateOnly to) RangeFor(VatPeriod period, DateOnly date)
        => StartingAt(period, StartOf(period, date));

    public static (DateOnly from, DateOnly to) Previous(VatPeriod period, DateOnly date)
        => StartingAt(period, StartOf(period, date).AddMonths(-MonthsOf(period)));

    /// <summary>
    /// After a closed date the next period starts the following day, unaligned if that day is not a
    /// period start; with nothing closed, the period before today's is used.
    /// </summary>
    public static (DateOnly from, DateOnly to) Next(VatPeriod period, DateOnly? lastClosedThrough, DateOnly today)
        => lastClosedThrough is { } d ? StartingAt(period, d.AddDays(1)) : Previous(period, today);

    /// <summary>Obdobie začínajúce od <paramref name="from"/> a končiace pred ďalším obdobím.</summary>
    public static (DateOnly from, DateOnly to) StartingAt(VatPeriod period, DateOnly from)
        => (from, from.AddMonths(MonthsOf(period)).AddDays(-1));

    /// <summary>
    /// True only for an aligned start and matching end, e.g. quarterly 2026-04-01 to 2026-06-30.
    /// </summary>
    public static bool IsWholePeriod(VatPeriod period, DateOnly from, DateOnly to)
        => from == StartOf(period, from) && StartingAt(period, from).to == to;

    public static string Label(VatPeriod period, DateOnly from) => period == VatPeriod.Quarterly
        ? $"{from.Year}-Q{(from.Month - 1) / 3 + 1}"
        : $"{from.Year}-{from.Month:00}";

    /// <summary>Text obdobia: <c>2026-Q1</c> (kvartál) alebo <c>2026-05</c> (mesiac),
    /// voliteľne s predponou <c>period:</c>.</summary>
    public static bool TryParse(string? text, out (DateOnly from, DateOnly to) range)
    {
        range = default;
        var t = (text ?? "").Trim();
        // Strips the 7-character prefix in any letter case.
        if (t.StartsWith("period:", StringComparison.OrdinalIgnoreCase)) t = t[7..];

        // kvartál
        var q = System.Text.RegularExpressions.Regex.Match(
            t, @"^(\d{4})-?Q([1-4])$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (q.Success)
        {
            // Quarter n starts in month (n - 1) * 3 + 1, so Q3 starts July 1.
            range = StartingAt(VatPeriod.Quarterly, new DateOnly(
                int.Parse(q.Groups[1].Value), (int.Parse(q.Groups[2].Value) - 1) * 3 + 1, 1));
            return true;
        }

        // mesiac
        var m = System.Text.RegularExpressions.Regex.Match(t, @"^(\d{4})-(\d{1,2})$");
        // The range check rejects months 0 and 13 or more, which the regex admits and the DateOnly
        // constructor would throw on.
        if (m.Success && int.Parse(m.Groups[2].Value) is >= 1 and <= 12)
        {
            range = StartingAt(VatPeriod.Monthly, new DateOnly(
                int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), 1));
            return true;
        }
        return false;
    }

    /// <summary>Rozsah priznania/výkazov z query (period=2026-Q1 | from,to) proti obdobiu firmy.</summary>
    public static (DateOnly from, DateOnly to) FromRequest(HttpRequest req, VatPeriod period, DateOnly today)
    {
        var hasFrom = DateOnly.TryParse(req.Query["from"], System.Globalization.CultureInfo.InvariantCulture, out var from);
        var hasTo = DateOnly.TryParse(req.Query["to"], System.Globalization.CultureInfo.InvariantCulture, out var to);
        // The period parameter counts only when neither from nor to parses.
        if (!hasFrom && !hasTo && TryParse(req.Query["period"], out var p)) return p;
        if (!hasFrom) from = hasTo ? StartOf(period, to) : StartOf(period, today);
        // The end follows from an unaligned from: monthly from 2026-02-15 gives 2026-03-14.
        if (!hasTo) to = StartingAt(period, from).to;
        return (from, to);
    }

    public static async Task<VatPeriod> OfCompanyAsync(AppDbContext db, Guid companyId)
        => (await db.Companies.FindAsync(companyId))?.VatPeriod ?? VatPeriod.Monthly;
}
