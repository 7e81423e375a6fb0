/*
 * Immutable records that carry registry entries, per-year counts and the resolve request between
 * the API and its callers.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public record RegistryRecordDto(
    Guid Id, int Year, int Sequence, string Number, DateOnly RegisteredAt, RegistryDirection Direction,
    string Subject, Guid? PartnerId, string? CounterpartyName, string? ForeignNumber, RegistryDeliveryMethod DeliveryMethod,
    string? AssignedTo, RegistryStatus Status, DateOnly? ResolvedAt,
    string? RegistryMark, string? ValueMark, int? RetentionYears,
    Guid? DocumentId, string? DocumentNumber, string? Note);

public record RegistryYearDto(int Year, int Count, int Open);

/// <summary>
/// ResolvedAt is optional, so a request that leaves it out binds it as null.
/// </summary>
public record RegistryResolveInput(DateOnly? ResolvedAt = null);
