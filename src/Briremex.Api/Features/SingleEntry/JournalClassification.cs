/*
 * Computes period totals for a single-entry journal and validates journal input against a fixed
 * set of categories. JournalTotals.Of splits signed euro movements per source into income and
 * expense, groups the allocations of classified rows by category, and divides Transit allocations
 * by sign. JournalCategories.Validate checks an amount and its allocations, using each category's
 * direction, before a row is accepted.
 */
namespace Briremex.Api.Features.SingleEntry;

public record JournalTotals(
    decimal CashIncome, decimal CashExpense,
    decimal BankIncome, decimal BankExpense,
    decimal TransitIncome, decimal TransitExpense,
    Dictionary<string, decimal> Allocations,
    decimal CashFxAdjustment = 0m)
{
    // AmountEur is the movement signed: positive income, negative expense.
    public static JournalTotals Of(List<JournalRow> period)
    {
        // Sums positive amounts for a source; Out negates the sum of negative amounts, so both
        // results are zero or positive, and rows with a null amount count as zero and drop out.
        decimal In(string source) =>
            period.Where(r => r.Source == source && (r.AmountEur ?? 0) > 0).Sum(r => r.AmountEur!.Value);
        decimal Out(string source) =>
            -period.Where(r => r.Source == source && (r.AmountEur ?? 0) < 0).Sum(r => r.AmountEur!.Value);
        // Only classified rows contribute allocations to the category and Transit figures.
        var parts = period.Where(r => r.Classified).SelectMany(r => r.Allocations).ToList();
        // Transit amounts are negated, so a Transit part of -30 becomes 30 of transit income and
        // one of +20 becomes 20 of transit expense.
        var transit = parts.Where(p => p.Category == "Transit").Select(p => -p.Amount).ToList();
        return new(In("Cash"), Out("Cash"), In("Bank"), Out("Bank"),
            transit.Where(n => n > 0).Sum(), -transit.Where(n => n < 0).Sum(),
            parts.GroupBy(p => p.Category).ToDictionary(g => g.Key, g => g.Sum(p => p.Amount)),
            period.Where(r => r.Source == "CashFx").Sum(r => r.AmountEur ?? 0));
    }
}

public record JournalInput(
    Guid? Revision, DateOnly Date, decimal? AmountEur, List<JournalAllocation> Allocations,
    string? Number = null, string? Description = null, Guid? AccountId = null,
    DateOnly? CorrectionDate = null, string? CorrectionReason = null);

public static class JournalCategories
{
    // direction: +1 income, -1 expense, 0 = Transit.
    public static readonly JournalCategory[] All =
    [
        new("GoodsSales", "Predaj tovaru", 1), new("ProductsServices", "Predaj výrobkov a služieb", 1),
        new("OtherIncome", "Ostatné príjmy", 1), new("Inventory", "Zásoby", -1),
        new("Services", "Služby", -1), new("Wages", "Mzdy", -1), new("Insurance", "Poistné a príspevky", -1),
        new("SocialFund", "Tvorba sociálneho fondu", -1), new("OtherExpense", "Ostatné výdavky", -1),
        new("NonTaxIncome", "Príjmy neovplyvňujúce základ dane", 1),
        new("NonTaxExpense", "Výdavky neovplyvňujúce základ dane", -1),
        new("Transit", "Priebežná položka", 0)
    ];

    /// <summary>
    /// Bounds the value and requires at most two decimals: 1.005 fails because rounding gives 1.00.
    /// </summary>
    public static bool IsMoney(decimal amount) =>
        amount is >= -9999999999999999.99m and <= 9999999999999999.99m && decimal.Round(amount, 2) == amount;

    public static void Validate(string source, decimal? amount, List<JournalAllocation> parts)
    {
        if (amount is not null && !IsMoney(amount.Value))
            throw Infrastructure.ApiException.BadRequest("Sumu zadajte v eurách na najviac dve desatinné miesta.");
        // Opening rows need an amount and no allocations, and OpeningCash cannot be negative.
        if (source.StartsWith("Opening", StringComparison.Ordinal))
        {
            if (amount is null || parts.Count > 0)
                throw Infrastructure.ApiException.BadRequest("Začiatočný stav má sumu bez daňového členenia.");
            if (source == "OpeningCash" && amount < 0) throw Infrastructure.ApiException.BadRequest("Začiatočný stav pokladnice nemôže byť záporný.");
            return;
        }
        // Needs one to All.Length allocations, each non-null, nonzero and a valid money amount,
        // with no category used twice.
        if (parts.Count == 0 || parts.Count > All.Length || parts.Any(p => p is null || !IsMoney(p.Amount) || p.Amount == 0)
            || parts.Select(p => p.Category).Distinct().Count() != parts.Count)
            throw Infrastructure.ApiException.BadRequest("Každý stĺpec vyberte raz a zadajte nenulovú sumu v eurocentoch.");
        var total = 0m;
        foreach (var part in parts)
        {
            var category = All.FirstOrDefault(c => c.Code == part.Category)
                ?? throw Infrastructure.ApiException.BadRequest("Neznáme členenie denníka.");
            if (source == "Closing" && category.Direction == 0)
                throw Infrastructure.ApiException.BadRequest("Priebežná položka vyžaduje pohyb na účte alebo v pokladnici.");
            // Income parts add, expense parts subtract and Transit keeps its own sign: GoodsSales
            // 100 with Services 30 gives 70.
            total += category.Direction == 0 ? part.Amount : part.Amount * category.Direction;
        }
        // Closing rows must carry no amount; for any other source the signed total must equal the
        // amount, so a null amount fails here.
        if (source == "Closing") { if (amount is not null) throw Infrastructure.ApiException.BadRequest("Uzávierková operácia nemá peňažný pohyb."); }
        else if (total != amount) throw Infrastructure.ApiException.BadRequest("Členenie musí zodpovedať celej sume pohybu vrátane prípadnej DPH.");
    }
}
