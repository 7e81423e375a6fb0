/*
 * Records carrying a requested complaint status change and three complaint counts.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Resolution, ResolvedAt and Note may be omitted and then default to null.
/// </summary>
public record ComplaintStatusInput(
    ComplaintStatus Status,
    ComplaintResolution? Resolution = null,
    DateOnly? ResolvedAt = null,
    string? Note = null);

public record ComplaintSummaryDto(
    int Open,
    int Overdue,
    int DueSoon);
