using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>One sale line: <see cref="StockItemId"/> — a stock item, <see cref="ServiceId"/> — a service from the
/// catalog; if neither is specified — a free-form line with <see cref="Description"/>.</summary>
public record RetailSaleLineInput(
    Guid? StockItemId = null,
    Guid? ServiceId = null,
    string? Description = null,
    decimal Quantity = 1,
    decimal? UnitPrice = null,
    decimal DiscountPercent = 0,
    string? VatRateCode = null,
    string? Unit = null);

/// <summary>Payment for a sale. <see cref="Kind"/> — cash or card. <see cref="Received"/> — amount
/// received from the customer.</summary>
public record RetailPaymentInput(RetailPaymentKind Kind = RetailPaymentKind.Cash, decimal? Received = null);

/// <summary>Closing the sale in the cash register.</summary>
public record RetailSaleInput(
    Guid CashRegisterId,
    List<RetailSaleLineInput> Lines,
    RetailPaymentInput? Payment = null,
    Guid? WarehouseId = null,
    Guid? PartnerId = null,
    decimal DiscountPercent = 0,
    string? Note = null,
    string? SeriesCode = null,
    bool? Post = null,
    Guid? EkasaRegisterId = null,
    string? EkasaReceiptId = null,
    DateOnly? Date = null);
