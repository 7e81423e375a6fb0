/*
 * Background loop that waits one minute after start, then every configured number of hours
 * rebuilds the demo sandbox with reset on, but only while a company flagged as demo exists.
 */
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;

namespace Briremex.Api.Features.Demo;

/// <summary>Na pozadí pravidelne (predvolene každých 24 hodín) znovu vytvorí ukážkový sandbox, ak demo firma existuje.
/// Nulový alebo záporný interval službu vypne.</summary>
public class DemoResetService(IServiceProvider sp, IConfiguration cfg, ILogger<DemoResetService> log) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken ct)
    {
        var hours = cfg.GetValue<int?>("Demo:ResetEveryHours") ?? 24;
        // Zero or negative hours return at once, so the service ends and never reseeds.
        if (hours <= 0) return;
        await Task.Delay(TimeSpan.FromMinutes(1), ct);

        while (!ct.IsCancellationRequested)
        {
            try
            {
                using var scope = sp.CreateScope();
                var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
                var demo = await db.Companies.AnyAsync(c => c.IsDemo, ct);
                // RunSeeder opens its own scope and context; this scope only checks the demo flag.
                if (demo) { await DemoEndpoints.RunSeeder(sp, true); log.LogInformation("Demo sandbox rebuilt"); }
            }
            catch (Exception ex) { log.LogError(ex, "Demo reset failed"); }
            await Task.Delay(TimeSpan.FromHours(hours), ct);
        }
    }
}
