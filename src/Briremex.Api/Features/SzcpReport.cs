/*
 * Sums journal lines into cost and revenue totals per dimension and builds report rows from them.
 * Accounts starting with 5 add debit minus credit to costs, those starting with 6 add credit minus
 * debit to revenue, and lines without a dimension share one bucket.
 */
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class SzcpReport
{
    public record Line(Guid? DimensionId, string AccountNumber, decimal Debit, decimal Credit);

    public static List<SzcpReportRow> Aggregate(
        IEnumerable<Line> lines,
        IReadOnlyDictionary<Guid, (string Code, string Name, bool IsActive)> names)
    {
        var cols = new Dictionary<Guid, (decimal costs, decimal revenue)>();
        var undefined = (costs: 0m, revenue: 0m);

        foreach (var l in lines)
        {
            if (l.AccountNumber.Length == 0) continue;
            if (l.AccountNumber[0] != '5' && l.AccountNumber[0] != '6') continue;

            // The tuple is a copy, so only the write-back below stores the change; an unseen
            // dimension starts at zero.
            var col = l.DimensionId is { } id
                ? cols.GetValueOrDefault(id)
                : undefined;

            if (l.AccountNumber[0] == '5') col.costs += (l.Debit - l.Credit);
            else col.revenue += (l.Credit - l.Debit);

            if (l.DimensionId is { } id2)
                cols[id2] = col;
            else
                undefined = col;
        }

        var rows = new List<SzcpReportRow>();
        // Rows follow the code, ignoring case; totals for ids absent from names are dropped.
        foreach (var (id, name) in names.OrderBy(x => x.Value.Code, StringComparer.OrdinalIgnoreCase))
        {
            cols.TryGetValue(id, out var c);
            // Inactive dimensions appear only with nonzero totals; costs 100 and revenue 150 give
            // a result of 50.
            if (name.IsActive || c.costs != 0m || c.revenue != 0m)
                rows.Add(new SzcpReportRow(id, name.Code, name.Name,
                    Money.R2(c.costs), Money.R2(c.revenue), Money.R2(c.revenue - c.costs)));
        }
        // The row for lines without a dimension comes last, and only when it has a nonzero total.
        if (undefined.costs != 0m || undefined.revenue != 0m)
            rows.Add(new SzcpReportRow(null, null, "(Nedefinované)",
                Money.R2(undefined.costs), Money.R2(undefined.revenue),
                Money.R2(undefined.revenue - undefined.costs)));

        return rows;
    }
}
