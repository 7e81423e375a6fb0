using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Request body for create / update of a <see cref="Warehouse"/>.</summary>
public record WarehouseInput(string Code, string Name, string StockAccount, bool IsDefault);
