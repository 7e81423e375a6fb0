using Briremex.Api.Domain;
using Briremex.Api.Features.Documents;

namespace Briremex.Api.Features;

// ---- Response DTOs ----

public record RetailItemDto(
    string Kind,
    Guid Id,
    string Code,
    string? Ean,
    string Name,
    string Unit,
    string VatRateCode,
    decimal VatRate,
    decimal UnitPrice,
    decimal? Quantity,
    bool Exact);

/// <summary>
/// One entry of RetailDailySummaryDto.ByPayment: Count and Amount total the payments of a single
/// kind within that day's summary.
/// </summary>
public record RetailPaymentSummaryDto(RetailPaymentKind Kind, int Count, decimal Amount);

/// <summary>
/// Raport dobowy "kasa": agreguje paragony sprzedaży w jednej dacie plus rozbicie
/// płatności per rodzaj + sprzedaż per stawka VAT.
/// </summary>
public record RetailDailySummaryDto(
    DateOnly Date,
    Guid? CashRegisterId,
    int Count,
    int CancelledCount,
    int PostedCount,
    decimal TotalNet,
    decimal TotalVat,
    decimal Rounding,
    decimal TotalGross,
    decimal CashReceived,
    decimal ChangeGiven,
    List<RetailPaymentSummaryDto> ByPayment,
    List<VatLineDto> ByVatRate,
    DateTime? FirstSaleAt,
    DateTime? LastSaleAt);
