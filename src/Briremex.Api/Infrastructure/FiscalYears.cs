using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Closings;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// Accounting years of a company: saved FiscalYear rows, with the calendar year as the fallback
/// where none is saved.
/// </summary>
public static class FiscalYears
{
    /// <summary>Error code shown when posting into an accounting year that has been closed. Distinct
    /// from the generic bad request so clients can tell it apart from a normal save failure.</summary>
    public const string PeriodClosedCode = "period_closed";

    /// <summary>True when the year runs from 1. 1. to 31. 12. of one calendar year. Any other
    /// range is a genuine fiscal year.</summary>
    public static bool IsCalendar(FiscalYear f) =>
        f.From.Month == 1 && f.From.Day == 1 && f.To.Month == 12 && f.To.Day == 31
        && f.From.Year == f.To.Year;

    /// <summary>Display label for a year: "2026" for a calendar year, "1. 10. 2024 – 30. 9. 2025"
    /// for a fiscal one.</summary>
    public static string Label(FiscalYear f) =>
        IsCalendar(f)
            ? f.Year.ToString()
            : $"{f.From:d. M. yyyy} – {f.To:d. M. yyyy}";

    /// <summary>The year that follows this one, with its boundaries: for a calendar year the next
    /// calendar year, for a fiscal one the same length shifted forward — so 1. 10. 2024 – 30. 9. 2025
    /// is followed by 1. 10. 2025 – 30. 9. 2026. Assumes <see cref="ValidateRange"/> passed.</summary>
    public static (int Year, DateOnly From, DateOnly To) Next(FiscalYear f)
    {
        // The next year always runs a full twelve months from the day after this one ends, even
        // when this one was shorter. A year ending 30. 6. is followed by 1. 7. – 30. 6.
        var from = f.To.AddDays(1);
        var to = from.AddYears(1).AddDays(-1);
        // The year number is the calendar year in which the period ends.
        return (to.Year, from, to);
    }

    /// <summary>The boundaries of the accounting year that contains <paramref name="today"/> for a
    /// company whose fiscal year starts in <paramref name="startMonth"/> — the last start-month at
    /// or before today, extended a year, shifted back a day. Asked in June 2025:
    /// April → (2026, 1. 4. 2025, 31. 3. 2026), June → (2026, 1. 6. 2025, 31. 5. 2026).
    /// January — and anything outside 1–12 — → calendar.</summary>
    public static (int Year, DateOnly From, DateOnly To) FirstFor(int startMonth, DateOnly today)
    {
        // Zero, negative and January all fall back to the calendar year of today.
        if (startMonth is <= 1 or > 12)
            return (today.Year, new DateOnly(today.Year, 1, 1), new DateOnly(today.Year, 12, 31));
        // Start month 9 asked in June: 1. 9. of this year is still ahead, so the year runs 1. 9.
        // last year – 31. 8. this year and is numbered this year.
        var from = new DateOnly(today.Year, startMonth, 1);
        if (from > today) from = from.AddYears(-1); // this fiscal year hasn't begun yet
        var to = from.AddYears(1).AddDays(-1);
        return (to.Year, from, to);
    }

    /// <summary>The saved accounting year that contains the date, or null for dates that have no
    /// year set up (a company may have years from 2024 to 2026 while a 2020 document predates them).</summary>
    public static async Task<FiscalYear?> ForDateAsync(AppDbContext db, Guid companyId, DateOnly date) =>
        await db.FiscalYears.Where(f => f.CompanyId == companyId && f.From <= date && date <= f.To)
            // A hand-edited data set could hold overlapping years; the earliest one wins deterministically.
            .OrderBy(f => f.From)
            .FirstOrDefaultAsync();

    /// <summary>The saved year with this number, or null.</summary>
    public static async Task<FiscalYear?> ByYearAsync(AppDbContext db, Guid companyId, int year) =>
        await db.FiscalYears.FirstOrDefaultAsync(f => f.CompanyId == companyId && f.Year == year);

    /// <summary>Accounting year containing the date; a date outside every saved year keeps its
    /// own calendar year.</summary>
    public static async Task<int> YearForAsync(AppDbContext db, Guid companyId, DateOnly date)
        => (await ForDateAsync(db, companyId, date))?.Year ?? date.Year;

    /// <summary>From/to boundaries of an accounting year — calendar when it isn't saved.</summary>
    public static (DateOnly From, DateOnly To) RangeOf(FiscalYear? f, int year)
        => f is not null
            ? (f.From, f.To)
            : (new DateOnly(year, 1, 1), new DateOnly(year, 12, 31));

    /// <summary>Boundaries of year <paramref name="year"/> — its saved range when it exists,
    /// otherwise the calendar year. Note an UNsaved year number is still construed as calendar;
    /// use <see cref="RangeForDateAsync"/> when the boundaries follow a date.</summary>
    public static async Task<(DateOnly From, DateOnly To)> RangeForAsync(AppDbContext db, Guid companyId, int year)
        => RangeOf(await ByYearAsync(db, companyId, year), year);

    /// <summary>The accounting year that contains a date plus that year's boundaries: a
    /// transaction on 1. 10. 2025 in a company with a 1. 10. 2025 – 30. 9. 2026 year gives
    /// (2026, 1. 10. 2025, 30. 9. 2026). A date outside every saved year gets its own calendar
    /// year.</summary>
    public static async Task<(int Year, DateOnly From, DateOnly To)> RangeForDateAsync(
        AppDbContext db, Guid companyId, DateOnly date)
    {
        // The number is resolved from the date first, and the boundaries are then looked up by
        // that number.
        var year = await YearForAsync(db, companyId, date);
        var (from, to) = RangeOf(await ByYearAsync(db, companyId, year), year);
        return (year, from, to);
    }

    /// <summary>Guard for writes that post a document: the date must fall inside a saved year
    /// that is still open, and <see cref="AccountingClosings"/> must allow posting on it.</summary>
    public static async Task<FiscalYear> RequireOpenAsync(AppDbContext db, Guid companyId, DateOnly date)
    {
        // Order of refusals: no saved year gives 400, a closed year gives 409 with period_closed,
        // and only an open year reaches the closings check.
        var fy = await ForDateAsync(db, companyId, date)
            ?? throw ApiException.BadRequest(
                $"Dátum {date:d. M. yyyy} nepatrí do žiadneho založeného účtovného roka. Založte ho v nastaveniach firmy.");
        if (fy.IsClosed)
            throw ApiException.Conflict($"Účtovný rok {Label(fy)} je uzavretý.", PeriodClosedCode);
        await AccountingClosings.EnsureOpenAsync(db, date);
        return fy;
    }

    /// <summary>Reason to refuse saved boundaries, or null when they are acceptable. One year
    /// may run up to 12 months (a 1. 10. – 30. 9. fiscal year qualifies) and may not overlap
    /// an existing one.</summary>
    public static string? ValidateRange(DateOnly from, DateOnly to, IEnumerable<FiscalYear> others)
    {
        // Checked in order: direction, length, whole months, overlap. Only the first failure is
        // reported.
        if (to < from) return "Koniec účtovného roka nemôže byť pred jeho začiatkom.";
        // The end may be at most the day before the start's anniversary: from 1. 2. the latest end
        // is 31. 1. of the next year.
        if (to > from.AddYears(1).AddDays(-1)) return "Účtovný rok môže trvať najviac 12 mesiacov.";
        // Accounting years run whole calendar months.
        if (from.Day != 1 || to != new DateOnly(to.Year, to.Month, DateTime.DaysInMonth(to.Year, to.Month)))
            return "Účtovný rok musí začínať prvým a končiť posledným dňom mesiaca.";
        // Both ends are inclusive, so years that share a day overlap and 30. 9. / 1. 10.
        // neighbours do not. A year compared with itself always overlaps, so "others" must not
        // contain the one being checked.
        var overlapping = others.FirstOrDefault(o => from <= o.To && o.From <= to);
        return overlapping is null ? null : $"Obdobie sa prekrýva s účtovným rokom {Label(overlapping)}.";
    }
}
