/*
 * Immutable records with value equality carry control run summaries, run inputs and check
 * descriptions.
 */
namespace Briremex.Api.Features.Control;

/// <summary>
/// From, To and Codes default to null and may be omitted; record equality compares the Codes array
/// by reference, not by contents.
/// </summary>
public record ControlRunDto(Guid Id, DateTime RunAt, string RunBy, int FindingCount, int Errors, int Warnings, int Infos, int Ignored, DateOnly? From = null, DateOnly? To = null, string[]? Codes = null);
public record ControlRunInput(DateOnly? From = null, DateOnly? To = null, string[]? Codes = null);
public record ControlCheckDto(string Code, string Name, string Area, bool CanFix, string[] Codes);
