/*
 * Carries one control finding as a positional record: its run, severity, location, guidance and
 * fix state.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Control;

/// <summary>
/// FixId and CanFix default to null and false, so callers without fix information can omit both.
/// </summary>
public record ControlFindingDto(
    Guid Id, Guid RunId, int SequenceNo, string Code, ControlSeverity Severity, string Area, string? DocumentNumber,
    Guid? EntityId, string? EntityType, string Title, string Detail, string? HowItShows, string? HowToFix,
    string? FixRoute, bool Ignored, DateTime RunAt,
    Guid? FixId = null, bool CanFix = false);
