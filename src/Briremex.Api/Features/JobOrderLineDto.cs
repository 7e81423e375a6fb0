/*
 * Carries one job order line's identity, kind, quantity, pricing, VAT rate and totals.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Net, Vat and Gross are passed in as given; nothing here computes them.
/// </summary>
public record JobOrderLineDto(Guid Id, int LineNo, JobOrderLineKind Kind, Guid? ServiceId, Guid? StockItemId, string Description, string Unit, decimal Quantity, decimal UnitPrice, string VatRateCode, decimal VatRate, decimal Net, decimal Vat, decimal Gross);
