/*
 * Computes statutory filing and payment deadlines for a company inside a date window, moving each
 * legal date forward to the next Slovak working day. SkHolidays supplies fixed-date and
 * Easter-based holidays. Compute generates VAT, corporate income tax and financial statement,
 * vehicle tax and advance-payment deadlines, using TaxPeriods and PeriodEnds to list the periods.
 * Each deadline goes through a local Add helper that rolls the date forward, filters it against
 * the window and records the legal date when it moved. The result is sorted by date, then by code.
 */
using System.Globalization;
using Briremex.Api.Domain;
using Briremex.Api.Features.Vat;

namespace Briremex.Api.Features.Calendar;

/// <summary>Pracovné dni a štátne sviatky – zákonné termíny sa posúvajú na najbližší pracovný deň.</summary>
public static class SkHolidays
{
    public static bool IsHoliday(DateOnly d)
    {
        // Fixed-date holidays are matched on (month, day); two of them count only up to a given
        // year.
        switch ((d.Month, d.Day))
        {
            case (1, 1): case (1, 6): case (5, 1): case (5, 8): case (7, 5):
            case (8, 29): case (9, 15): case (11, 1):
            case (12, 24) or (12, 25) or (12, 26): return true;
            case (9, 1): return d.Year < 2025;      // sviatok len do r. 2024
            case (11, 17): return d.Year < 2026;    // sviatok len do r. 2025
        }
        // Moveable holidays: Good Friday is two days before Easter Sunday and Easter Monday is one
        // day after it.
        var easter = EasterSunday(d.Year);                                      // Veľký piatok, Veľkonočný pondelok
        return d == easter.AddDays(-2) || d == easter.AddDays(1);
    }

    public static bool IsWorkingDay(DateOnly d) =>
        d.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday) && !IsHoliday(d);

    /// <summary>
    /// Steps forward one day at a time and returns d unchanged if it is already a working day; a
    /// Saturday is followed to Monday, or further if Monday is a holiday.
    /// </summary>
    public static DateOnly NextWorkingDay(DateOnly d)
    {
        while (!IsWorkingDay(d)) d = d.AddDays(1);
        return d;
    }

    /// <summary>Veľkonočná nedeľa (gregoriánsky výpočet).</summary>
    public static DateOnly EasterSunday(int year)
    {
        // Integer-only Gregorian Easter computation; for 2025 it gives h = 23, l = 6, m = 0.
        int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4,
            f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30,
            i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
        // With those values (h + l − 7m + 114) = 143, so month = 143 / 31 = 4 and day = 143 % 31 +
        // 1 = 20, giving 20 April 2025.
        int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
        return new DateOnly(year, month, day);
    }
}

/// <summary>Termín k zákonnej povinnosti; OriginalDate je zákonný termín, ak sa posunul na pracovný deň.</summary>
public sealed record TaxDeadline(string Code, DateOnly Date, string Title, string Detail, string Link,
    DateOnly? OriginalDate);

public static class TaxDeadlines
{
    public const string VatReturn = "vat_return", VatControlStatement = "vat_control_statement",
        VatSummaryStatement = "vat_summary_statement", IncomeTax = "income_tax",
        FinancialStatements = "financial_statements", VehicleTax = "vehicle_tax",
        IncomeTaxAdvance = "income_tax_advance", VehicleTaxAdvance = "vehicle_tax_advance";

    /// <summary>
    /// Culture used only to get Slovak month names for labels.
    /// </summary>
    private static readonly CultureInfo Sk = CultureInfo.GetCultureInfo("sk-SK");

    public static List<TaxDeadline> Compute(Company company,
        IReadOnlyCollection<FiscalYear> fiscalYears, DateOnly from, DateOnly to)
    {
        var result = new List<TaxDeadline>();

        // The window check is applied after rolling, so a legal date just before `from` still
        // counts when its working-day date falls inside the window. OriginalDate is set only when
        // the date moved.
        void Add(string code, DateOnly legal, string title, string detail, string link)
        {
            var d = SkHolidays.NextWorkingDay(legal);
            if (d < from || d > to) return;
            var moved = d != legal;
            result.Add(new TaxDeadline(code, d, title,
                detail + (moved ? $"{(detail == null ? "" : " · ")}zákonný termín {legal:d. M. yyyy} pripadá na {DayName(legal)}, " +
                    "lehota sa posúva na najbližší pracovný deň" : ""),
                link, moved ? legal : null));
        }

        // DPH: priznanie + kontrolný výkaz + súhrnný výkaz (ak existuje) → do 25. dňa mesiaca
        // po skončení zdaňovacieho obdobia (§ 78, § 78a).
        if (company.IsVatPayer)
        {
            var period = company.VatPeriod;
            // Starts two months before the window, so periods that ended before `from` can still
            // produce a due date on the 25th that falls inside it.
            var firstStart = VatPeriods.StartOf(period, from.AddMonths(-2));
            for (var start = firstStart; start <= to; start = start.AddMonths(VatPeriods.MonthsOf(period)))
            {
                var (pFrom, pTo) = VatPeriods.StartingAt(period, start);
                // The due date is the 25th of the month after the period ends, e.g. a period
                // ending 31.3.2025 is due 25.4.2025. Day 25 exists in every month, so AddMonths
                // never clamps it.
                var due = new DateOnly(pTo.Year, pTo.Month, 25).AddMonths(1);
                var label = PeriodLabel(period, pFrom);
                Add(VatReturn, due, $"Priznanie DPH za {label} a splatnosť dane",
                    "§ 78 zákona o DPH", "/reports/vat");
                Add(VatControlStatement, due, $"Kontrolný výkaz DPH za {label}", "§ 78a zákona o DPH", "/reports/vat-control");
                Add(VatSummaryStatement, due, $"Súhrnný výkaz DPH za {label}",
                    "ak boli dodania tovaru alebo služieb do iného členského štátu EÚ (§ 80)", "/reports/vat-summary-statement");
            }
        }

        // Daň z príjmov PO + účtovná závierka: do 3 mesiacov po skončení zdaňovacieho obdobia
        // (§ 49 ods. 2, § 23a zákona o účtovníctve) – pre každé zdaňovacie obdobie v okne.
        foreach (var (zFrom, zTo, zlabel) in TaxPeriods(company, fiscalYears, from, to))
        {
            // Goes through the day after the end so that month-length clamping cannot shorten the
            // deadline: 30.9 → 1.10 → 1.1 → minus one day = 31.12, whereas 30.9 plus three months
            // would give only 30.12.
            var afterEnd = zTo.AddDays(1).AddMonths(3);
            var due = afterEnd.AddDays(-1);
            Add(IncomeTax, due, $"Daňové priznanie k dani z príjmov PO za {zlabel} a splatnosť dane",
                $"zdaňovacie obdobie {zFrom:d. M. yyyy} – {zTo:d. M. yyyy}; lehotu možno predĺžiť oznámením " +
                    "o 3 mesiace (§ 49 ods. 3 ZDP)", "/reports/income-tax");
            Add(FinancialStatements, due, $"Účtovná závierka za {zlabel} – uloženie do registra",
                "súvaha, výkaz ziskov a strát a poznámky sa ukladajú spolu s daňovým priznaním " +
                    "(§ 23a zákona o účtovníctve)", "/reports/statements");
        }

        // Daň z motorových vozidiel: za právnickú osobu do 31. januára roka nasledujúceho po uplynulom
        // roku, ak vozidlá používala na podnikanie (§ 9 zákona č. 361/2014 Z. z.).
        for (int year = from.Year; year <= to.Year + 1; year++)
            Add(VehicleTax, new DateOnly(year, 1, 31), $"Daňové priznanie k dani z motorových vozidiel za rok {year - 1} a splatnosť dane",
                "§ 9 zákona č. 361/2014 Z. z.; ak firma vozidlá na podnikanie nepoužívala, priznanie sa nepodáva",
                "/reports/vehicle-tax");

        // Preddavky na daň z príjmov PO (§ 42 ZDP) podľa zvoleného obdobia.
        if (company.IncomeTaxAdvancePeriod != TaxAdvancePeriod.None)
        {
            // Falls back to January when the stored start month is outside 1–12.
            var startMonth = company.FiscalYearStartMonth is >= 1 and <= 12 ? company.FiscalYearStartMonth : 1;
            foreach (var (due, label) in PeriodEnds(company.IncomeTaxAdvancePeriod, startMonth, from, to))
                Add(IncomeTaxAdvance, due, $"Preddavok na daň z príjmov PO za {label}",
                    "§ 42 zákona o dani z príjmov – výška podľa poslednej známej daňovej povinnosti",
                    "/reports/income-tax");
        }

        // Preddavky na daň z motorových vozidiel (§ 10 zákona č. 361/2014 Z. z.) – rovnaké obdobia.
        if (company.VehicleTaxAdvancePeriod != TaxAdvancePeriod.None)
        {
            // Vehicle tax advances always use calendar quarters, so the start month is fixed at 1.
            foreach (var (due, label) in PeriodEnds(company.VehicleTaxAdvancePeriod, 1, from, to))
                Add(VehicleTaxAdvance, due, $"Preddavok na daň z motorových vozidiel za {label}",
                    "§ 10 zákona č. 361/2014 Z. z.", "/reports/vehicle-tax");
        }

        // The ordinal tie-break on Code keeps the order stable for deadlines that share a date.
        return result.OrderBy(d => d.Date).ThenBy(d => d.Code, StringComparer.Ordinal).ToList();
    }

    /// <summary>Zdaňovacie obdobia prekrývajúce okno: evidované firemné roky, inak kalendárne roky.</summary>
    private static IEnumerable<(DateOnly From, DateOnly To, string Label)> TaxPeriods(
        Company company, IReadOnlyCollection<FiscalYear> fiscalYears, DateOnly from, DateOnly to)
    {
        // Picks fiscal years ending between four months before `from` and `to`, so a year that
        // ended just before the window, with its three-month deadline inside it, is still
        // included.
        var inWindow = fiscalYears.Where(f => f.To >= from.AddMonths(-4) && f.To <= to).OrderBy(f => f.From).ToList();
        if (inWindow.Count > 0)
            foreach (var f in inWindow)
                yield return (f.From, f.To, YearLabel(f.From, f.To));
        else
            for (int year = from.Year - 1; year <= to.Year; year++)
            {
                // When no fiscal years match, calendar years from the year before `from` through
                // `to`'s year are used instead.
                var yf = new DateOnly(year, 1, 1);
                var yt = new DateOnly(year, 12, 31);
                yield return (yf, yt, YearLabel(yf, yt));
            }
    }

    /// <summary>Koncové dni období preddavkov (posledný deň mesiaca, resp. štvrťroka fiškálneho roka).</summary>
    private static IEnumerable<(DateOnly Due, string Label)> PeriodEnds(TaxAdvancePeriod period, int startMonth,
        DateOnly from, DateOnly to)
    {
        // Obdobia končiace v okne, počnúc mesiacom pred oknom.
        var first = new DateOnly(from.Year, from.Month, 1).AddMonths(-1);
        // PeriodEnds yields period ends without filtering; periods whose dates fall outside the
        // window are dropped later by Add.
        var last = new DateOnly(to.Year, to.Month, 1);
        for (var m = first; m <= last; m = m.AddMonths(1))
        {
            // End is the last day of m's month.
            var end = m.AddMonths(1).AddDays(-1);
            // Otherwise the period is quarterly: the expression ((m.Month − startMonth) % 12 + 12)
            // % 12 gives m's position 0–11 within the fiscal year, and a remainder of 2 mod 3
            // marks a quarter's last month. For example, with startMonth 7, September (2) and
            // December (5) match.
            if (period == TaxAdvancePeriod.Monthly)       // každý mesiac
                yield return (end, MonthLabel(m));
            else if (((m.Month - startMonth) % 12 + 12) % 12 % 3 == 2)   // koniec štvrťroka fiškálneho roka
            {
                // If the fiscal year starts in January, the calendar quarter number is used, e.g.
                // March gives "1. štvrťrok". Otherwise the quarter is labelled by its date range.
                var qStart = m.AddMonths(-2);
                var label = startMonth == 1 ? $"{(m.Month - 1) / 3 + 1}. štvrťrok {m.Year}"
                    : $"štvrťrok {qStart:d. M. yyyy} – {end:d. M. yyyy}";
                yield return (end, label);
            }
        }
    }

    /// <summary>
    /// A span of exactly 1.1–31.12 of one year is labelled as that year; any other span is labelled
    /// by its dates.
    /// </summary>
    private static string YearLabel(DateOnly from, DateOnly to) =>
        from.Month == 1 && from.Day == 1 && to.Month == 12 && to.Day == 31 && from.Year == to.Year
            ? $"rok {from.Year}"
            : $"účtovné obdobie {from:d. M. yyyy} – {to:d. M. yyyy}";

    /// <summary>
    /// Quarterly labels use the calendar quarter of the period start; every other VAT period is
    /// labelled by month name.
    /// </summary>
    public static string PeriodLabel(VatPeriod period, DateOnly from) =>
        period == VatPeriod.Quarterly ? $"{(from.Month - 1) / 3 + 1}. štvrťrok {from.Year}" : MonthLabel(from);

    private static string MonthLabel(DateOnly d) => $"{Sk.DateTimeFormat.GetMonthName(d.Month)} {d.Year}";

    /// <summary>
    /// Add calls this only for a moved date, so a weekday reaching this point is treated as a
    /// holiday.
    /// </summary>
    private static string DayName(DateOnly d) => d.DayOfWeek == DayOfWeek.Sunday ? "nedeľu"
        : d.DayOfWeek == DayOfWeek.Saturday ? "sobotu" : "sviatok";
}
