using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Cenové úrovne firmy. Úroveň určuje, ako sa počíta cena položky: pevná hladina Cena 1–3,
/// prirážka k nákupnej cene alebo zľava z Ceny 1. Úrovne použité u partnera alebo ako
/// firemná predvolená sa len vypínajú, nemažú.
/// </summary>
public static class PriceLevels
{
    public const int MaxCodeLength = 10;
    public const int MaxNameLength = 80;

    /// <summary>
    /// Predvolené úrovne, ktoré dostane firma, ak ešte nemá žiadnu.
    /// </summary>
    public static readonly (string Code, string Name, PriceLevelKind Kind)[] DefaultLevels =
    {
        ("C1", "Cena 1", PriceLevelKind.Price1),
        ("C2", "Cena 2", PriceLevelKind.Price2),
        ("C3", "Cena 3", PriceLevelKind.Price3),
    };

    /// <summary>
    /// Doplní predvolené úrovne, ak firma nemá ešte ani jednu; predvolenou je Cena 1.
    /// Už existujúce úrovne sa nemenia.
    /// </summary>
    public static async Task EnsureDefaultsAsync(AppDbContext db, Guid companyId)
    {
        // Inactive levels count too, so a company whose levels are all switched off gets no new
        // defaults.
        if (await db.PriceLevels.AnyAsync())
            return;
        foreach (var (code, name, kind) in DefaultLevels)
            db.PriceLevels.Add(new PriceLevel
            {
                CompanyId = companyId, Code = code, Name = name, Kind = kind,
                IsDefault = kind == PriceLevelKind.Price1,
            });
        // Saved at once so the query that follows in PricesAsync already sees the new levels.
        await db.SaveChangesAsync();
    }

    /// <summary>
    /// Cena položky pod danou úrovňou. <c>Price1</c>–<c>Price3</c> berú príslušnú hladinu;
    /// <c>MarkupOnPurchase</c> nákupnú cenu s prirážkou <c>Percent</c>; <c>DiscountFromPrice1</c>
    /// Cenu 1 so zľavou <c>Percent</c>. Bez úrovne platí Cena 1.
    /// </summary>
    public static decimal PriceFor(StockItem item, PriceLevel? level) => level?.Kind switch
    {
        PriceLevelKind.Price1 => Money.R2(item.SalePrice),
        PriceLevelKind.Price2 => Money.R2(item.SalePrice2),
        PriceLevelKind.Price3 => Money.R2(item.SalePrice3),
        PriceLevelKind.MarkupOnPurchase => Money.R2(item.PurchasePrice * (1 + level.Percent / 100m)),
        PriceLevelKind.DiscountFromPrice1 => Money.R2(item.SalePrice * (1 - level.Percent / 100m)),
        _ => Money.R2(item.SalePrice),
    };

    /// <summary>Vyrieši účinnú úroveň pre výpočet cenníka: priradená odberateľovi → firemná predvolená → Cena1.</summary>
    public static (PriceLevel? Level, string Source) Resolve(IReadOnlyCollection<PriceLevel> levels, Guid? partnerLevelId, Guid? companyLevelId)
    {
        if (partnerLevelId is { } p)
        {
            // An inactive partner level is skipped and resolution falls through to the company
            // level.
            var level = levels.FirstOrDefault(l => l.Id == p && l.IsActive);
            if (level is not null)
                return (level, "partner");
        }
        if (companyLevelId is { } c)
        {
            var level = levels.FirstOrDefault(l => l.Id == c && l.IsActive);
            if (level is not null)
                return (level, "company");
        }
        var defaultLevel = levels.FirstOrDefault(l => l.IsDefault && l.IsActive);
        // A default of kind Price1 yields the same price as no level, so it is reported as null
        // with source "price1".
        return defaultLevel is not null && defaultLevel.Kind != PriceLevelKind.Price1
            ? (defaultLevel, "company")
            : (null, "price1");
    }

    /// <summary>Ceny položky pre každú aktívnu úroveň firmy spolu s účinnou úrovňou (prípadne pre daného odberateľa).</summary>
    public static async Task<StockItemPricesDto> PricesAsync(AppDbContext db, Guid companyId, StockItem item, Guid? partnerId)
    {
        await EnsureDefaultsAsync(db, companyId);
        // The default level comes first, then the rest by code.
        var levels = await db.PriceLevels.Where(l => l.IsActive)
            .OrderByDescending(l => l.IsDefault).ThenBy(l => l.Code).ToListAsync();
        Guid? partnerLevelId = null;
        if (partnerId is { } pid)
        {
            // An unknown partner stops the whole request with NotFound rather than falling back to
            // company pricing.
            var partner = await db.Partners.FindAsync(pid) ?? throw ApiException.NotFound("Partner");
            partnerLevelId = partner.PriceLevelId;
        }
        var companyLevelId = await db.Companies.Where(c => c.Id == companyId).Select(c => c.DefaultPriceLevelId).FirstOrDefaultAsync();
        var (effective, source) = Resolve(levels, partnerLevelId, companyLevelId);
        var values = levels.Select(l => new StockItemPriceDto(
            l.Id, l.Code, l.Name, l.Kind, l.Percent, PriceFor(item, l), l.IsDefault,
            effective is not null ? l.Id == effective.Id : l.Kind == PriceLevelKind.Price1 && l.IsDefault)).ToList();
        return new StockItemPricesDto(item.Id, effective?.Id, source, PriceFor(item, effective), values);
    }

    /// <summary>
    /// Úrovne používané aj mimo tohto editoru — priradené partnerovi alebo navolené ako firemná
    /// predvolená. Takéto sa len vypnú, nemažú.
    /// </summary>
    public static async Task<HashSet<Guid>> UsedIdsAsync(AppDbContext db, Guid companyId)
    {
        var used = await db.Partners.Where(p => p.PriceLevelId != null)
            .Select(p => p.PriceLevelId!.Value).Distinct().ToListAsync();
        var set = used.ToHashSet();
        if (await db.Companies.Where(c => c.Id == companyId).Select(c => c.DefaultPriceLevelId).FirstOrDefaultAsync() is { } d)
            set.Add(d);
        return set;
    }

    /// <summary>
    /// Nastaví danú úroveň za firemnú predvolenú: ostatným zruší príznak IsDefault
    /// a firma na ňu nasmeruje DefaultPriceLevelId.
    /// </summary>
    public static async Task SetDefaultAsync(AppDbContext db, Guid companyId, PriceLevel level)
    {
        // Changes are only tracked here, so the caller must save them. The given level's own
        // IsDefault is left as it is.
        foreach (var other in await db.PriceLevels.Where(l => l.IsDefault && l.Id != level.Id).ToListAsync())
            other.IsDefault = false;
        // If the company is not found, only the other levels' flags are cleared.
        var company = await db.Companies.IgnoreQueryFilters().FirstOrDefaultAsync(c => c.Id == companyId);
        if (company is not null)
            company.DefaultPriceLevelId = level.Id;
    }

    /// <summary>
    /// Zruší úrovni príznak predvolenej; ak na ňu firma smerovala, DefaultPriceLevelId sa vymaže.
    /// </summary>
    public static async Task ClearDefaultAsync(AppDbContext db, Guid companyId, PriceLevel level)
    {
        level.IsDefault = false;
        var company = await db.Companies.IgnoreQueryFilters().FirstOrDefaultAsync(c => c.Id == companyId);
        if (company is not null && company.DefaultPriceLevelId == level.Id)
            company.DefaultPriceLevelId = null;
    }

    /// <summary>
    /// All errors are collected before anything is thrown, so the client gets every field message
    /// at once. Percent is not checked for fixed kinds because Apply zeroes it.
    /// </summary>
    public static void Validate(PriceLevelInput i)
    {
        var errors = new Dictionary<string, string[]>();
        if (string.IsNullOrWhiteSpace(i.Code))
            errors["code"] = new[] { "Kód je povinný." };
        else if (i.Code.Trim().Length > MaxCodeLength)
            errors["code"] = new[] { $"Kód má najviac {MaxCodeLength} znakov." };
        if (string.IsNullOrWhiteSpace(i.Name))
            errors["name"] = new[] { "Názov je povinný." };
        else if (i.Name.Trim().Length > MaxNameLength)
            errors["name"] = new[] { $"Názov má najviac {MaxNameLength} znakov." };
        if (!Enum.IsDefined(i.Kind))
            errors["kind"] = new[] { "Typ musí byť Price1, Price2, Price3, MarkupOnPurchase alebo DiscountFromPrice1." };
        else if (i.Kind == PriceLevelKind.MarkupOnPurchase && i.Percent < 0)
            errors["percent"] = new[] { "Prirážka nesmie byť záporná." };
        else if (i.Kind == PriceLevelKind.DiscountFromPrice1 && (i.Percent < 0 || i.Percent > 100))
            errors["percent"] = new[] { "Zľava musí byť od 0 do 100 %." };
        if (i.IsDefault && !i.IsActive)
            errors["isDefault"] = new[] { "Neaktívna úroveň nemôže byť predvolená." };
        if (errors.Count > 0)
            throw ApiException.Validation(errors);
    }

    public static void Apply(PriceLevel x, PriceLevelInput i)
    {
        // Codes are trimmed and upper-cased, so "c1" is stored as "C1".
        x.Code = i.Code.Trim().ToUpperInvariant();
        x.Name = i.Name.Trim();
        x.Kind = i.Kind;
        // Percent is kept only for the computed kinds; fixed levels always store 0.
        x.Percent = i.Kind is PriceLevelKind.MarkupOnPurchase or PriceLevelKind.DiscountFromPrice1 ? Money.R2(i.Percent) : 0;
        x.IsDefault = i.IsDefault;
        x.IsActive = i.IsActive;
    }

    public static PriceLevelDto ToDto(PriceLevel x, bool used) =>
        new(x.Id, x.Code, x.Name, x.Kind, x.Percent, x.IsDefault, x.IsActive, used);
}
