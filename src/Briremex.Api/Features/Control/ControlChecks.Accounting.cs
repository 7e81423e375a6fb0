/*
 * Helpers for accounting checks that total sold quantities per stock item and build zero-padded
 * sequential document numbers.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Control;

public static partial class ControlChecks
{
    /// <summary>
    /// Skips cancelled documents, already converted ones, delivery notes and orders, and items
    /// without a stock item; two invoices selling 3 and 2 of one item give 5.
    /// </summary>
    internal static Dictionary<Guid, decimal> SoldByStockItem(IEnumerable<Document> documents)
        => documents
            .Where(x => x.Status != DocumentStatus.Cancelled && x.ConvertedToId == null
                        && x.Type is not (DocumentType.DeliveryNote or DocumentType.ReceivedDeliveryNote
                            or DocumentType.OrderReceived or DocumentType.OrderIssued))
            .SelectMany(x => x.Items)
            .Where(i => i.StockItemId != null)
            .GroupBy(i => i.StockItemId!.Value)
            .ToDictionary(g => g.Key, g => g.Sum(i => i.Quantity));

    /// <summary>
    /// With stem "INV", n 42 and len 5 this gives "INV00042"; a longer number is never truncated.
    /// </summary>
    internal static string NextNumber(string stem, long n, int len)
        => stem + n.ToString(System.Globalization.CultureInfo.InvariantCulture).PadLeft(len, '0');
}
