/*
 * Request shapes for a goods list: a dated header for one partner with optional period, transport
 * and note, and lines that may each reference a stock item, service or delivery note.
 */
namespace Briremex.Api.Features;

public record GoodsListLineInput(string Description, decimal Quantity, string Unit, decimal UnitPrice,
    string VatRateCode, Guid? StockItemId = null, Guid? ServiceId = null, Guid? DeliveryNoteId = null);
public record GoodsListInput(DateOnly Date, Guid PartnerId, List<GoodsListLineInput> Lines,
    DateOnly? PeriodFrom = null, DateOnly? PeriodTo = null, string? Transport = null, string? Note = null);
