/*
 * Loads, validates and saves the single reminder configuration row, and turns it into reminder
 * texts and late-payment interest. SaveAsync rejects bad input with one validation error that
 * holds every failing field, then updates the existing row or inserts one. RateText derives the
 * wording of the interest rate from the interest mode, and ToDto and Text both put that wording
 * into the default or custom level texts. Interest computes the amount: in FixedDaily mode, 1000
 * outstanding at 0.05 per day for 10 days late gives 1000 × 0.05 / 100 × 10 = 5 before Money.R2,
 * and an asOf before the due date gives 0.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Interest;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Partners;

/// <summary>Nastavenie upomienok: jedno na firmu.</summary>
public static class ReminderSettings
{
    /// <summary>
    /// Takes the first row the query returns. When there is none, it returns a new default with
    /// companyId that is not added to the context, so nothing is saved.
    /// </summary>
    public static async Task<ReminderSetting> GetAsync(AppDbContext db, Guid companyId)
        => await db.ReminderSettings.FirstOrDefaultAsync() ?? new ReminderSetting { CompanyId = companyId };

    public static async Task<ReminderSetting> SaveAsync(AppDbContext db, Guid companyId, ReminderSettingsInput i)
    {
        // All checks run before anything is thrown, so the response lists every invalid field at
        // once. Null texts pass the length check.
        var errors = new Dictionary<string, string[]>();
        if (i.MinDays < 0) errors["minDays"] = ["Počet dní po splatnosti nesmie byť záporný."];
        if (i.MinAmount < 0) errors["minAmount"] = ["Najmenšia suma nesmie byť záporná."];
        if (i.MaxLevel is < 1 or > 3) errors["maxLevel"] = ["Počet úrovní je 1 až 3."];
        if (i.IntervalDays < 0) errors["intervalDays"] = ["Odstup medzi upomienkami nesmie byť záporný."];
        if (i.DueDays is < 0 or > 365) errors["dueDays"] = ["Lehota na úhradu je 0 až 365 dní."];
        if (i.PenaltyDueDays is < 0 or > 365) errors["penaltyDueDays"] = ["Lehota na úhradu penalizácie je 0 až 365 dní."];
        foreach (var (field, text) in new[] { ("textLevel1", i.TextLevel1), ("textLevel2", i.TextLevel2), ("textLevel3", i.TextLevel3) })
            if (text is { Length: > 2000 }) errors[field] = ["Text môže mať najviac 2 000 znakov."];
        if (errors.Count > 0) throw ApiException.Validation(errors);

        // Uses the same lookup as GetAsync. When no row exists, Add makes the new entity tracked,
        // so SaveChangesAsync inserts the values assigned below; otherwise they update the loaded
        // row.
        var s = await db.ReminderSettings.FirstOrDefaultAsync()
             ?? db.ReminderSettings.Add(new ReminderSetting { CompanyId = companyId }).Entity;
        s.MinDays = i.MinDays;
        s.MinAmount = Money.R2(i.MinAmount);
        s.MaxLevel = i.MaxLevel;
        s.IntervalDays = i.IntervalDays;
        s.DueDays = i.DueDays;
        s.PenaltyDueDays = i.PenaltyDueDays;
        s.InterestMode = i.InterestMode;
        s.Commercial = i.Commercial;
        // Blank texts are stored as null, which makes Text fall back to DefaultText for that
        // level.
        s.TextLevel1 = N(i.TextLevel1);
        s.TextLevel2 = N(i.TextLevel2);
        s.TextLevel3 = N(i.TextLevel3);
        await db.SaveChangesAsync();
        return s;
    }

    public static ReminderSettingsDto ToDto(ReminderSetting s, Company c)
    {
        // The rate wording is built once and used for all three defaults. It is empty for modes
        // other than Statutory and FixedDaily, and then the level-3 default leaves out interest.
        // FixedDaily writes the rate in sk-SK with up to two decimals, so 0.05 becomes "0,05 % za
        // každý deň omeškania".
        string rate = RateText(s, c);
        return new ReminderSettingsDto(s.MinDays, s.MinAmount, s.MaxLevel, s.IntervalDays, s.DueDays,
            s.PenaltyDueDays, s.InterestMode, s.Commercial, s.TextLevel1, s.TextLevel2, s.TextLevel3,
            DefaultText(1, rate), DefaultText(2, rate), DefaultText(3, rate), c.InterestRatePerDay, rate);
    }

    /// <summary>Úrok z omeškania podľa nastavenia upomienok: zákonná sadzba alebo sadzba firmy.</summary>
    public static decimal Interest(ReminderSetting s, Company c, decimal outstanding, DateOnly dueDate, DateOnly asOf)
        => s.InterestMode switch
        {
            ReminderInterestMode.Statutory => StatutoryInterest.Compute(outstanding, dueDate, asOf, s.Commercial),
            ReminderInterestMode.FixedDaily => Money.R2(outstanding * c.InterestRatePerDay / 100m
                                                     * Math.Max(0, asOf.DayNumber - dueDate.DayNumber)),
            _ => 0m,
        };

    /// <summary>Slovný popis sadzby do textu upomienok.</summary>
    public static string RateText(ReminderSetting s, Company c) => s.InterestMode switch
    {
        ReminderInterestMode.Statutory => s.Commercial
            ? "základnej úrokovej sadzby Európskej centrálnej banky platnej v prvý deň omeškania zvýšenej o 9 percentuálnych bodov (§ 369 ods. 2 Obchodného zákonníka, § 1 nariadenia vlády č. 21/2013 Z. z.)"
            : "základnej úrokovej sadzby Európskej centrálnej banky platnej v prvý deň omeškania zvýšenej o 5 percentuálnych bodov (§ 3 nariadenia vlády č. 87/1995 Z. z.)",
        ReminderInterestMode.FixedDaily => c.InterestRatePerDay.ToString("0.##",
            CultureInfo.GetCultureInfo("sk-SK")) + " % za každý deň omeškania",
        _ => "",
    };

    /// <summary>Štandardný text úrovne v slovenčine; tretia úroveň uvádza slovný popis sadzby.</summary>
    public static string DefaultText(int level, string rateText) => level switch
    {
        1 => "Vážený obchodný partner, pri kontrole našej evidencie sme zistili, že nasledovné faktúry neboli k dnešnému dňu uhradené. Pokiaľ ste platbu medzičasom vykonali, považujte túto upomienku za bezpredmetnú.",
        2 => "Vážený obchodný partner, napriek predchádzajúcej upomienke evidujeme nasledovné neuhradené faktúry po splatnosti. Žiadame Vás o ich úhradu v uvedenej lehote. V opačnom prípade budeme nútení uplatniť úrok z omeškania a vymáhať pohľadávku súdnou cestou.",
        _ => string.IsNullOrEmpty(rateText)
            ? "Vážený obchodný partner, za oneskorenú úhradu nižšie uvedených faktúr Vás naposledy vyzývame na úhradu; ďalším krokom je vymáhanie pohľadávky."
            : $"Vážený obchodný partner, za oneskorenú úhradu nižšie uvedených faktúr si uplatňujeme úrok z omeškania vo výške {rateText}.",
    };

    public static string Text(ReminderSetting s, Company c, int level, DateOnly? due)
    {
        string rate = RateText(s, c);
        // Any level other than 1 or 2, such as 0 or 4, uses the third-level text.
        string? template = level switch { 1 => s.TextLevel1, 2 => s.TextLevel2, _ => s.TextLevel3 };
        if (string.IsNullOrWhiteSpace(template)) return DefaultText(level, rate);
        // In a custom template, {sadzba} is replaced by the rate wording and {lehota} by the due
        // date in sk-SK "d. M. yyyy" form, or by an empty string when due is null.
        return template.Replace("{sadzba}", rate)
            .Replace("{lehota}", due?.ToString("d. M. yyyy", CultureInfo.GetCultureInfo("sk-SK")) ?? "");
    }

    /// <summary>
    /// Blank or whitespace-only input becomes null, and anything else is trimmed.
    /// </summary>
    static string? N(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
