/*
 * Runs the account-control catalog over one fiscal year and folds the findings into one row per
 * catalog check. It chooses the year, loads that year's data for its From–To range through
 * ControlData, and gets the findings from ControlChecks.Run. Each catalog entry then collects the
 * findings whose code equals its Code or is among its Codes. It reports the worst severity, the
 * most severe finding's title and fix route, and the count.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Control;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Closings;

/// <summary>
/// Kontroly pred ročnou uzávierkou: katalóg kontroly účtov (<see cref="ControlChecks"/>) nad dokladmi
/// a zápismi účtovného roka, po jednom riadku na overenie. Rok bez parametra = bežný založený rok,
/// inak posledný založený rok pred ním.
/// </summary>
public static class YearEndChecks
{
    public static async Task<YearEndChecksResult> RunAsync(AppDbContext db, Guid companyId, int? yearArg)
    {
        var years = await db.FiscalYears.Where(f => f.CompanyId == companyId).OrderBy(f => f.Year).ToListAsync();
        var currentYear = DateTime.Today.Year;
        // An explicit year wins. Otherwise the current calendar year is used if it exists, else
        // the latest year before it, else the earliest existing year, else the current year. For
        // example, with years 2022 and 2023 and today in 2025, 2023 is chosen. With no years at
        // all, the current year is chosen and NotFound follows.
        var year = yearArg
            ?? (years.Any(f => f.Year == currentYear) ? currentYear : years.Where(f => f.Year <= currentYear).Select(f => (int?)f.Year).Max()
                ?? (years.Count > 0 ? years.Min(f => f.Year) : currentYear));
        var fy = years.FirstOrDefault(f => f.Year == year)
            ?? throw ApiException.NotFound($"Účtovný rok {year}");

        var data = await ControlData.LoadAsync(db, companyId, fy.From, fy.To);
        var findings = ControlChecks.Run(data, null);
        var checks = ControlChecks.Catalog.Select(c =>
        {
            var mine = findings.Where(f => f.Code == c.Code || c.Codes.Contains(f.Code)).ToList();
            // No findings means no severity, which is shown as "ok".
            var worst = mine.Count == 0 ? (ControlSeverity?)null : mine.Max(f => f.Severity);
            var first = mine.OrderByDescending(f => f.Severity).FirstOrDefault();
            // With three findings, the message is the most severe finding's title followed by "(a
            // ďalšie, spolu 3)".
            return new YearEndCheck(
                c.Code,
                c.Name,
                worst?.ToString().ToLowerInvariant() ?? "ok",
                mine.Count == 0,
                first is null ? "Bez nálezov." : mine.Count == 1 ? first.Title : $"{first.Title} (a ďalšie, spolu {mine.Count})",
                first?.FixRoute,
                mine.Count);
        }).ToList();
        var errors = checks.Count(c => c.Severity == "error");
        var warnings = checks.Count(c => c.Severity == "warning");
        // The year passes when no check has error severity; warnings are counted but do not block.
        return new YearEndChecksResult(year, fy.From, fy.To, errors == 0, errors, warnings, checks);
    }
}
