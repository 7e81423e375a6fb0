using Microsoft.EntityFrameworkCore;
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Bank.Feed;

public sealed partial class BankFeedImporter
{
    // Imported documents by their import key (cancelled ones excluded), looked up in chunks.
    private async Task<Dictionary<string, MatchedDoc>> DocumentsAsync(List<string> importKeys, CancellationToken ct)
    {
        var result = new Dictionary<string, MatchedDoc>(StringComparer.Ordinal);
        // Chunks of 500 keep the IN list of each query bounded.
        foreach (var keys in importKeys.Chunk(Chunk))
        {
            var found = await db.Documents.AsNoTracking()
                .Where(d => d.ImportKey != null && keys.Contains(d.ImportKey) && d.Status != DocumentStatus.Cancelled)
                .Select(d => new { d.ImportKey, d.Id, d.Number })
                .ToListAsync(ct);
            // When two non-cancelled documents share an import key, the first one returned is
            // kept.
            foreach (var d in found) result.TryAdd(d.ImportKey!, new MatchedDoc(d.Id, d.Number));
        }
        return result;
    }

    // Of the feed's movements on the touched statements: how many lines there are and how many
    // of them are matched (to a document, a counter account or a rule) or posted.
    private async Task<(int Total, int Matched)> CountAsync(
        HashSet<Guid> statementIds, HashSet<string> externalIds, CancellationToken ct)
    {
        var total = 0;
        var matched = 0;
        foreach (var ids in statementIds.Chunk(Chunk))
        {
            var lines = await db.BankLines.AsNoTracking()
                .Where(l => ids.Contains(l.BankStatementId) && l.ExternalId != null)
                .Select(l => new { l.ExternalId, l.Status, l.MatchedDocumentId, l.AccountNumber })
                .ToListAsync(ct);
            // The query also returns lines of other sources on those statements. Only the ids of
            // this run's feed are counted.
            foreach (var l in lines.Where(l => externalIds.Contains(l.ExternalId!)))
            {
                total++;
                if (l.Status != BankLineStatus.Unmatched || l.MatchedDocumentId != null || l.AccountNumber != null)
                    matched++;
            }
        }
        return (total, matched);
    }
}
