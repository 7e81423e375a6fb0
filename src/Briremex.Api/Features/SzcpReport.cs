using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public static class SzcpReport
{
    public record Line(Guid? DimensionId, string AccountNumber, decimal Debit, decimal Credit);

    public static List<SzcpReportRow> Aggregate(
        IEnumerable<Line> lines,
        IReadOnlyDictionary<Guid, (string Number, string Name, bool IsUnderConstruction)> names)
    {
        var cols = new Dictionary<Guid, (decimal ziskyKc, decimal stratyKc)>();
        var undefined = (ziskyKc: 0m, stratyKc: 0m);

        foreach (var l in lines)
        {
            if (l.AccountNumber.Length == 0) continue;
            if (l.AccountNumber[0] != '5' && l.AccountNumber[0] != '6') continue;

            var col = l.DimensionId is { } id
                ? cols.GetValueOrDefault(id)
                : undefined;

            if (l.AccountNumber[0] == '5') col.ziskyKc += (l.Debit - l.Credit);
            else col.stratyKc += (l.Credit - l.Debit);

            if (l.DimensionId is { } id2)
                cols[id2] = col;
            else
                undefined = col;
        }

        var rows = new List<SzcpReportRow>();
        foreach (var (id, name) in names.OrderBy(x => x.Value.Number, StringComparer.OrdinalIgnoreCase))
        {
            cols.TryGetValue(id, out var c);
            if (name.IsUnderConstruction || c.ziskyKc != 0m || c.stratyKc != 0m)
                rows.Add(new SzcpReportRow(id, name.Number, name.Name,
                    Money.R2(c.ziskyKc), Money.R2(c.stratyKc), Money.R2(c.stratyKc - c.ziskyKc)));
        }
        if (undefined.ziskyKc != 0m || undefined.stratyKc != 0m)
            rows.Add(new SzcpReportRow(null, null, "(Nedefinované)",
                Money.R2(undefined.ziskyKc), Money.R2(undefined.stratyKc),
                Money.R2(undefined.stratyKc - undefined.ziskyKc)));

        return rows;
    }
}
