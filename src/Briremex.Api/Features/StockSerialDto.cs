namespace Briremex.Api.Features;

/// <summary>
/// Pojedyncza pozycja serii (numer seryjny / szarża) wraz z danymi przyjęcia, wydania
/// oraz datą ważności.
/// </summary>
public record StockSerialDto(
    Guid       Id,
    Guid       StockItemId,
    string     StockItemCode,
    string     StockItemName,
    string     Unit,
    string     SerialNumber,
    string?    BatchCode,
    DateOnly?  ExpiresAt,
    decimal    Quantity,
    Guid?      ReceivedMovementId,
    string     ReceivedMovementNumber,
    DateOnly   ReceivedAt,
    Guid?      IssuedMovementId,
    string?    IssuedMovementNumber,
    DateOnly?  IssuedAt,
    Guid?      IssuedDocumentId,
    string?    IssuedDocumentNumber,
    string?    Note,
    bool       IsOnStock,
    bool       IsExpired);

/// <summary>Podsumowanie widoku "Numery seryjne" — liczby numerów na stanie / wydanych / przeterminowanych / z kończącą się ważnością.</summary>
public record StockSerialSummaryDto(int OnStock, int Issued, int Expired, int ExpiringSoon);
