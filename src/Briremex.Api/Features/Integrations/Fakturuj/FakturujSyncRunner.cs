using System.Collections.Concurrent;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;

namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>
/// Spustí synchronizáciu jednej firmy s fakturuj.si vo vlastnom scope (ručne z nastavení aj z
/// <see cref="FakturujSyncJob"/>); pre jednu firmu beží naraz najviac jeden beh.
/// </summary>
public static class FakturujSyncRunner
{
    private static readonly ConcurrentDictionary<Guid, byte> Running = new();

    public static bool IsRunning(Guid companyId) => Running.ContainsKey(companyId);

    /// <summary>Vráti uložený beh, alebo null, keď pre firmu už beh beží.</summary>
    public static async Task<IntegrationSyncRun?> RunAsync(IServiceScopeFactory scopes, Guid companyId, string trigger,
        ILogger log, CancellationToken ct, string? requestedBy = null)
    {
        if (!Running.TryAdd(companyId, 0))
        {
            log.LogInformation("fakturuj.si sync of company {Company} is already running", companyId);
            return null;
        }
        try
        {
            using var scope = scopes.CreateScope();
            var sp = scope.ServiceProvider;
            var company = new SyncCompanyScope(companyId);
            await using var db = new AppDbContext(sp.GetRequiredService<DbContextOptions<AppDbContext>>(), company);
            var service = new FakturujSyncService(db, sp.GetRequiredService<FakturujClient>(),
                sp.GetRequiredService<ILogger<FakturujSyncService>>(), new DocumentService(db, company),
                sp.GetRequiredService<IDataProtectionProvider>(), sp.GetService<IHttpClientFactory>());
            return await service.RunAsync(companyId, trigger, requestedBy, ct);
        }
        finally
        {
            Running.TryRemove(companyId, out _);
        }
    }
}
