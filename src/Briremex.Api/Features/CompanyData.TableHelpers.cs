using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;

namespace Briremex.Api.Features;

public static partial class CompanyData
{
    /// <summary>Hromadně smaže řádky firmy z jedné tabulky (bez filtrů dotazu) a vrátí jejich počet.</summary>
    private static Task<int> Delete<T>(DbSet<T> set, Guid companyId) where T : class
        => set.IgnoreQueryFilters()
            .Where(e => EF.Property<Guid?>(e, "CompanyId") == companyId)
            .ExecuteDeleteAsync();

    /// <summary>Počet řádků entity <typeparamref name="T"/>, které ještě patří firmě (volá se reflexí z CountAsync).</summary>
    private static Task<int> CountOf<T>(AppDbContext db, Guid companyId) where T : class
        => db.Set<T>().IgnoreQueryFilters()
            .CountAsync(e => EF.Property<Guid?>(e, "CompanyId") == companyId);
}
