namespace Briremex.Api.Features;

// Ceny skladovej položky v každej úrovni a efektívna úroveň.
public record StockItemPricesDto(Guid StockItemId, Guid? EffectivePriceLevelId, string Source, decimal UnitPrice, List<StockItemPriceDto> Levels);
