using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Vat;

/// <summary>
/// Sadzby DPH s platnosťou od <see cref="VatRate.ValidFrom"/> (vrátane) do <see cref="VatRate.ValidTo"/>
/// (vrátane; bez konca, ak nie je zadaný). Doklad sa kóduje sadzbou platnou k dátumu DPH dokladu.
/// </summary>
public static class VatRates
{
    /// <summary>
    /// Both ends are inclusive, and a null ValidTo means no end.
    /// </summary>
    public static bool IsValidAt(VatRate r, DateOnly date)
        => r.ValidFrom <= date && (r.ValidTo is null || r.ValidTo >= date);

    public static Task<List<VatRate>> AllAsync(AppDbContext db)
        => db.VatRates.OrderBy(r => r.Code).ThenBy(r => r.ValidFrom).ToListAsync();

    /// <summary>Sadzby platné k dátumu — pri viacerých (nakonfigurovaných nesprávne) vyhrá najnovšia.</summary>
    public static Dictionary<string, VatRate> At(IEnumerable<VatRate> all, DateOnly date)
        => all.Where(r => IsValidAt(r, date))
              .GroupBy(r => r.Code)
              .ToDictionary(g => g.Key, g => g.OrderByDescending(r => r.ValidFrom).ThenByDescending(r => r.Id).First());

    public static async Task<Dictionary<string, VatRate>> RatesAtAsync(AppDbContext db, DateOnly date)
        => At(await AllAsync(db), date);

    /// <summary>
    /// The error tells apart a code that exists but is not valid on the tax date from a code that
    /// does not exist.
    /// </summary>
    public static VatRate Resolve(IReadOnlyDictionary<string, VatRate> at, IEnumerable<VatRate> all, string code, DateOnly date)
        => at.TryGetValue(code, out var r) ? r
           : throw ApiException.BadRequest(
               all.Any(x => x.Code == code)
                   ? $"Sadzba DPH '{code}' neplatí k dátumu {date:d. M. yyyy} (Dátum DPH dokladu)."
                   : $"Neznáma sadzba DPH '{code}'.");

    /// <summary>
    /// Sadzba platná k <paramref name="date"/>; ak žiadna neplatí, najnovšia s daným kódom.
    /// </summary>
    public static VatRate ResolveOrLatest(IReadOnlyDictionary<string, VatRate> at, IEnumerable<VatRate> all, string code, DateOnly date)
        => (at.TryGetValue(code, out var r) ? r : null)
           ?? all.Where(x => x.Code == code).OrderByDescending(x => x.ValidFrom).FirstOrDefault()
           ?? throw ApiException.BadRequest($"Neznáma sadzba DPH '{code}'.");

    /// <summary>
    /// Kód preklopený na sadzbu platnú k <paramref name="date"/>, ak aktuálny kód k dátumu neplatí.
    /// Vráti kód platnej sadzby s rovnakým alebo najbližším vyšším percentom ako najnovšia sadzba
    /// daného kódu; ak vyššia nie je, najvyššiu platnú sadzbu. Ak kód v danom dátume platí,
    /// k dátumu neplatí žiadna sadzba, alebo kód nemá žiadny záznam, vráti ho nezmenený.
    /// </summary>
    public static string Recode(IEnumerable<VatRate> all, string code, DateOnly date)
    {
        // Materialised once, because the list is enumerated several times below.
        var list = all as IReadOnlyList<VatRate> ?? all.ToList();
        var at = At(list, date);
        // The code is returned unchanged when it is valid at the date, or when no rate at all is
        // valid then.
        if (at.ContainsKey(code) || at.Count == 0) return code;

        var old = list.Where(x => x.Code == code).OrderByDescending(x => x.ValidFrom).FirstOrDefault()?.Rate;
        if (old is null) return code;
        // Picks the lowest valid rate at or above the code's latest percent, or else the highest
        // valid one. With 5, 19 and 23 valid: old 20 gives 23, old 19 gives 19, old 25 gives 23.
        var candidate = at.Values.Where(v => v.Rate >= old.Value).OrderBy(v => v.Rate).FirstOrDefault()
                        ?? at.Values.OrderByDescending(v => v.Rate).First();
        return candidate.Code;
    }

    public static async Task<VatRate> ResolveAsync(AppDbContext db, string code, DateOnly date)
    {
        var all = await AllAsync(db);
        return Resolve(At(all, date), all, code, date);
    }

    /// <summary>
    /// Percentuálna sadzba kódu platná k dátumu; ak žiadna neplatí, najnovšia s daným kódom;
    /// nepoznaný kód = 0 %.
    /// </summary>
    public static decimal PercentAt(IEnumerable<VatRate> all, string code, DateOnly date)
    {
        var rows = all.Where(r => r.Code == code).ToList();
        // Unlike At, ties on ValidFrom are not broken by Id, so input order decides.
        var r = rows.Where(r => IsValidAt(r, date))
                   .OrderByDescending(r => r.ValidFrom)
                   .FirstOrDefault()
                ?? rows.OrderByDescending(r => r.ValidFrom).FirstOrDefault();
        // An unknown code counts as 0 %.
        return r is null ? 0m : r.Rate;
    }

    /// <summary>Mapa kód → sadzba platná k dátumu.</summary>
    public static Dictionary<string, decimal> PercentagesAt(IEnumerable<VatRate> all, DateOnly date)
    {
        var list = all.ToList();
        return list.Select(r => r.Code).Distinct().ToDictionary(c => c, c => PercentAt(list, c, date));
    }

    /// <summary>
    /// Kód sadzby s danou percentuálnou sadzbou: platný k dátumu, pri viacerých najnovší;
    /// ak žiadny k dátumu neplatí, najnovší s danou sadzbou. null, ak sadzba neexistuje.
    /// </summary>
    public static string? CodeFor(IEnumerable<VatRate> all, decimal percent, DateOnly date)
        => all.Where(r => r.Rate == percent)
              .OrderByDescending(r => IsValidAt(r, date))
              .ThenByDescending(r => r.ValidFrom)
              .Select(r => r.Code)
              .FirstOrDefault();

    /// <summary>
    /// Účet DPH pre doklad: z účtu sadzby (výstupný / vstupný / nenárokovateľný pri neuplatnení
    /// odpočtu); ak sadzba účet nemá, účet pravidla dokladu.
    /// </summary>
    public static string VatAccount(VatRate? rate, PostingRule rule, bool issued, bool vatNotApplied)
        => issued
            ? rate?.OutputAccount ?? rule.VatOutputAccount
            : vatNotApplied
                ? rate?.UnclaimedAccount ?? rate?.InputAccount ?? rule.VatInputAccount
                : rate?.InputAccount ?? rule.VatInputAccount;
}
