using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;

namespace Briremex.Api.Features.Fx;

/// <summary>
/// Účty kurzových rozdielov firmy: strata (563) a zisk (663) z účtovej osnovy.
/// <see cref="NonTax"/>: firma kurzové rozdiely nezahŕňa do základu dane (nastavenie FxDiffInTaxBase),
/// preto sa prednostne berú analytické účty označené ako daňovo neúčinné.
/// </summary>
public sealed record FxAccounts(string Loss, string Gain, bool NonTax)
{
    public const string DefaultLoss = "563.000";
    public const string DefaultGain = "663.000";

    public static async Task<FxAccounts> ResolveAsync(AppDbContext db, Guid companyId)
    {
        // A company that is not found counts as including differences in the tax base, so nonTax
        // is false.
        var inTaxBase = await db.Companies.Where(c => c.Id == companyId)
            .Select(c => (bool?)c.FxDiffInTaxBase).FirstOrDefaultAsync() ?? true;
        var nonTax = !inTaxBase;
        var accounts = await db.Accounts.AsNoTracking()
            .Where(a => a.IsActive && (a.Number.StartsWith("563") || a.Number.StartsWith("663")))
            .Select(a => new { a.Number, a.IsNonTax })
            .ToListAsync();
        // Picks among active accounts with the prefix. Ones whose IsNonTax matches the company
        // setting come first, then the lowest number by ordinal order. With nonTax, 563.100
        // (non-tax) beats 563.000. With no match, the default is used.
        string Pick(string synthetic, string fallback) =>
            accounts.Where(a => a.Number.StartsWith(synthetic))
                .OrderBy(a => a.IsNonTax == nonTax ? 0 : 1).ThenBy(a => a.Number, StringComparer.Ordinal)
                .Select(a => a.Number).FirstOrDefault() ?? fallback;
        return new FxAccounts(Pick("563", DefaultLoss), Pick("663", DefaultGain), nonTax);
    }
}
