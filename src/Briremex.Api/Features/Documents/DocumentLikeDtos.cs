/*
 * Immutable records carry a document's partner snapshot, its line items with optional computed
 * amounts, and per-VAT-rate summary totals.
 */
using System;

namespace Briremex.Api.Features.Documents;

public record PartnerSnapshotDto(
    string Name,
    string? Ico,
    string? Dic,
    string? IcDph,
    string? Street,
    string? City,
    string? Zip,
    string? Country,
    string? Code = null);

/// <summary>
/// Net, Vat and Gross are nullable, so an item can be built without computed amounts, and the last
/// four parameters default to null so callers can omit them.
/// </summary>
public record DocumentItemDto(
    Guid? Id,
    int LineNo,
    string Description,
    decimal Quantity,
    string Unit,
    decimal UnitPrice,
    string VatRateCode,
    decimal DiscountPercent,
    string AccountNumber,
    decimal? Net,
    decimal? Vat,
    decimal? Gross,
    Guid? StockItemId = null,
    Guid? AdvanceDocumentId = null,
    string? VatSumType = null,
    string? CustomsCode = null);

/// <summary>
/// Pairs the VAT rate code with its numeric Rate and holds that rate's net, VAT and gross totals.
/// </summary>
public record VatLineDto(
    string VatRateCode,
    decimal Rate,
    decimal Net,
    decimal Vat,
    decimal Gross);
