/*
 * Part of the fakturuj.si sync service: compares documents previously imported for a connection's
 * company against the remote IDs seen during the current sync. It returns a warning list for the
 * sync log rather than deleting anything.
 */
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Briremex.Api.Data;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Integrations.Fakturuj;

public sealed partial class FakturujSyncService(
    AppDbContext db, FakturujClient client, ILogger<FakturujSyncService> log,
    Documents.DocumentService documents, IDataProtectionProvider protection, IHttpClientFactory? http = null)
{
    /// <summary>
    /// Detects documents that were once imported from fakturuj.si but no longer exist there.
    /// We do NOT delete them locally, so this only collects a warning for the sync log.
    /// </summary>
    private async Task<List<string>> DetectOrphanedImportsAsync(
        IntegrationConnection conn, HashSet<string> seen, CancellationToken ct)
    {
        var from = conn.SyncFrom;
        // Only this company's documents issued on or after the connection's SyncFrom, whose
        // ImportKey starts with "fakturuj:", are considered.
        var imported = await db.Documents.AsNoTracking()
            .Where(d => d.CompanyId == conn.CompanyId && d.ImportKey != null
                        && d.ImportKey.StartsWith("fakturuj:")
                        && d.IssueDate >= from)
            .Select(d => new { d.ImportKey, d.Number })
            .ToListAsync(ct);

        // The key's text after the first colon is the remote ID, e.g. "fakturuj:123" is checked as
        // "123" against seen.
        var orphans = imported
            .Where(d => !seen.Contains(d.ImportKey![(d.ImportKey!.IndexOf(':') + 1)..]))
            .Select(d => d.Number)
            .OrderBy(n => n)
            .ToList();

        // With no orphans, nothing is logged and the list is empty.
        if (orphans.Count == 0) return [];

        log.LogWarning("fakturuj.si sync of company {Company}: {Count} documents no longer exist in fakturuj.si ({Numbers})",
            conn.CompanyId, orphans.Count, string.Join(", ", orphans.Take(5)));
        // A single message giving the count and at most five sorted numbers, ending with an
        // ellipsis when more than five are missing.
        return [$"Vo fakturuj.si už chýba {orphans.Count} prevzatých dokladov (tu ostávajú): {string.Join(", ", orphans.Take(5))}{(orphans.Count > 5 ? ", …" : "")}"];
    }
}
