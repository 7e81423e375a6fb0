using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Suggested payment-order lines derived from consumption-based payment items.</summary>
public sealed record PaymentOrderSuggestion(DateOnly AsOf, List<PaymentOrderLineDto> Lines);

// ── Price levels ─────────────────────────────────────────

public record PriceLevelInput(string Code, string Name, PriceLevelKind Kind,
    decimal Percent = 0m, bool IsDefault = false, bool IsActive = true);

/// <summary>
/// Unlike PriceLevelInput, this carries Id and IsUsed, which are output-only and cannot be set
/// through input.
/// </summary>
public record PriceLevelDto(Guid Id, string Code, string Name, PriceLevelKind Kind, decimal Percent,
    bool IsDefault, bool IsActive, bool IsUsed);

/// <summary>
/// The result of a delete request: the caller reads Deactivated to tell a deactivation apart from
/// the other outcome.
/// </summary>
public sealed record PriceLevelDeleteResult(bool Deactivated);

/// <summary>The price per unit of one product at one price level, as shown or posted.</summary>
public record StockItemPriceDto(Guid PriceLevelId, string Code, string Name, PriceLevelKind Kind,
    decimal Percent, decimal UnitPrice, bool IsDefault, bool IsEffective);
