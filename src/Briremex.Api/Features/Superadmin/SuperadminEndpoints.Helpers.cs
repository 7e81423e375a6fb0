using System.Security.Claims;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Briremex.Api.Features.Auth;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Superadmin;

public static partial class SuperadminEndpoints
{
    /// <summary>
    /// Shared by every paged list. Requested pages below 1 are served as page 1.
    /// </summary>
    public const string Prefix = "/superadmin";
    private const int PageSize = 50;

    /// <summary>Záznam auditu platformy (bez firmy): kto (e-mail správcu), čo a nad ktorým používateľom.</summary>
    private static AuditEntry Audit(string user, string entity, Guid id, string action, string? label) => new()
    {
        At = DateTime.UtcNow,
        User = user,
        Entity = entity,
        EntityId = id.ToString(),
        Action = action,
        Label = label,
        Changes = "{}",
    };

    /// <summary>Registrácie (nové účty) po týždňoch za posledných 12 týždňov od najstaršieho; týždeň začína pondelkom, posledný je aktuálny.</summary>
    private static async Task<int[]> RegistrationTrendAsync(AppDbContext db)
    {
        var today = DateTime.UtcNow.Date;
        // Goes back to this week's Monday, then 11 more weeks. (DayOfWeek + 6) % 7 turns Monday
        // into 0 and Sunday into 6. On a Wednesday that is 2 days plus 77 days back, which gives
        // 12 Monday-based buckets.
        var start = today.AddDays(-(((int)today.DayOfWeek + 6) % 7) - 7 * 11);
        var created = await db.Users.AsNoTracking().Where(u => u.CreatedAt >= start).Select(u => u.CreatedAt).ToListAsync();
        var weeks = new int[12];
        foreach (var at in created)
            weeks[Math.Min(11, (int)((at - start).TotalDays / 7))]++;
        return weeks;
    }
}
