/*
 * Works out how much of each advance document has been deducted by items of other documents.
 * DeductedAdvancesAsync starts from one document's items, sums them per linked advance and loads
 * each advance's header fields to build sorted link records. DeductedAmountsAsync starts from a
 * set of advance ids, sums linked item gross amounts across non-cancelled documents, then adds the
 * amounts returned by AlreadySettledAmounts.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Briremex.Api.Data;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Documents;

public partial class DocumentService
{
    public static async Task<List<AdvanceLinkDto>> DeductedAdvancesAsync(AppDbContext db, Document d)
    {
        // Each net is rounded before summing, so for one advance, items with net 100 and 50 give
        // 150.
        var groups = d.Items
            .Where(i => i.AdvanceDocumentId.HasValue)
            .GroupBy(i => i.AdvanceDocumentId!.Value)
            .ToDictionary(
                g => g.Key,
                g => g.Sum(r => Money.R2(r.Net))
            );

        // Returns early when no item links an advance, so no database query runs.
        if (groups.Count == 0)
            return [];

        var ids = groups.Keys.ToList();

        var advances = await db.Documents
            .Where(x => ids.Contains(x.Id))
            .Select(x => new
            {
                x.Id,
                x.Type,
                x.Number,
                x.IssueDate,
                x.Status,
                x.PaidAmount
            })
            .ToListAsync();

        // Indexing groups is safe because every loaded id came from its keys; linked ids with no
        // matching document are left out.
        return advances
            .Select(x => new AdvanceLinkDto(
                x.Id,
                x.Type,
                x.Number,
                x.IssueDate,
                x.Status,
                groups[x.Id],
                x.PaidAmount
            ))
            .OrderBy(a => a.IssueDate)
            .ThenBy(a => a.Number)
            .ToList();
    }

    public static async Task<Dictionary<Guid, decimal>> DeductedAmountsAsync(
        AppDbContext db,
        IReadOnlyCollection<Guid> proformaIds,
        Guid? excludeDocumentId = null)
    {
        if (proformaIds.Count == 0) return new();

        // Still an unexecuted query, so the join below applies the status and exclusion filters in
        // the database.
        var query = db.Documents.Where(x => x.Status != DocumentStatus.Cancelled);

        if (excludeDocumentId.HasValue)
            query = query.Where(x => x.Id != excludeDocumentId.Value);

        var links = await db.DocumentItems
            .Where(i => i.AdvanceDocumentId != null && proformaIds.Contains(i.AdvanceDocumentId.Value))
            .Join(query,
                i => i.DocumentId,
                x => x.Id,
                (i, x) => new { Advance = i.AdvanceDocumentId!.Value, i.Gross })
            .ToListAsync();

        // Absolute values make negative deduction lines count positively, so gross -200 and -50
        // give 250.
        var result = links
            .GroupBy(r => r.Advance)
            .ToDictionary(
                g => g.Key, g => Money.R2(g.Sum(r => Math.Abs(r.Gross)))
            );

        // GetValueOrDefault starts from zero, so an advance with no linked items still gets an
        // entry.
        foreach (var (pid, amt) in await AlreadySettledAmounts(proformaIds, db))
            result[pid] = Money.R2(result.GetValueOrDefault(pid) + amt);

        return result;
    }
}
