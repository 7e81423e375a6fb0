/*
 * Immutable records carry the input for a job order and its lines, with JobOrderInput holding a
 * list of JobOrderLineInput. Omitted optional values default to null, and the status defaults to
 * Received.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public record JobOrderInput(
    DateOnly ReceivedAt,
    Guid PartnerId,
    string SubjectDescription,
    string Defect,
    List<JobOrderLineInput> Lines,
    DateOnly? PromisedAt = null,
    string? ContactName = null,
    string? ContactPhone = null,
    string? SerialNumber = null,
    decimal? EstimatedPrice = null,
    JobOrderStatus Status = JobOrderStatus.Received,
    string? Resolution = null,
    DateOnly? CompletedAt = null,
    DateOnly? IssuedAt = null,
    string? Note = null);

/// <summary>
/// Each line carries its own quantity, unit, unit price and VAT rate code. ServiceId and
/// StockItemId are optional references that default to null.
/// </summary>
public record JobOrderLineInput(
    JobOrderLineKind Kind,
    string Description,
    decimal Quantity,
    string Unit,
    decimal UnitPrice,
    string VatRateCode,
    Guid? ServiceId = null,
    Guid? StockItemId = null);
