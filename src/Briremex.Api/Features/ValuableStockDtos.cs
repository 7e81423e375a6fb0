/*
 * Immutable data record for one stock row: a type's identity, nominal value and account, with in,
 * out and resulting quantities and values.
 */
namespace Briremex.Api.Features;

public record ValuableStockDto(
    Guid TypeId,
    string Code,
    string Name,
    decimal NominalValue,
    string Account,
    decimal InQuantity,
    decimal OutQuantity,
    decimal Quantity,
    decimal InValue,
    decimal OutValue,
    decimal Value
);
