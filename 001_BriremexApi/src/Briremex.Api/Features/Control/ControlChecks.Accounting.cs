using Briremex.Api.Domain;

namespace Briremex.Api.Features.Control;

public static partial class ControlChecks
{
    internal static Dictionary<Guid, decimal> SoldByStockItem(IEnumerable<DocumentItem> items)
        => items
            .Where(i => i.Document!.Status != DocumentStatus.Storno && i.Document.ConvertedToId == null
                        && i.Document.Type is not (DocumentType.Delivery or DocumentType.Order)
                        && i.StockItemId != null)
            .GroupBy(i => i.StockItemId!.Value)
            .ToDictionary(g => g.Key, g => g.Sum(i => i.Quantity));

    internal static string NextNumber(string stem, long n, int len)
        => stem + n.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(len, '0');
}
