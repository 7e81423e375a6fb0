namespace Briremex.Api.Features.Control.Fixes;

/// <summary>
/// Potwierdzenie zastosowanego auto-poprawienia pojedynczego findingu.
/// </summary>
public record ControlFixDto(
    Guid Id,
    Guid FindingId,
    Guid RunId,
    string Code,
    string EntityType,
    Guid? EntityId,
    string DocumentNumber,
    string Before,
    string After,
    Guid? JournalEntryId,
    DateTime FixedAt,
    string FixedBy);
