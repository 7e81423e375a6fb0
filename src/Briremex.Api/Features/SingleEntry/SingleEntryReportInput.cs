/*
 * Immutable records that hold company details, the amounts keyed by string that feed a report, and
 * the rows of a statement.
 */
using System;
using System.Collections.Generic;

namespace Briremex.Api.Features.SingleEntry;

public sealed record SingleEntryCompany(string Name, string? Ico, string? Dic, string? SkNace,
    string? Street, string? City, string? Zip, string? Phone, string? Email);

/// <summary>
/// Previous may be null, so an input can carry only the Current amounts.
/// </summary>
public sealed record SingleEntryReportInput(
    Dictionary<string, decimal> Current,
    Dictionary<string, decimal>? Previous,
    string? PreviousMode,
    DateOnly? CompiledOn);

public sealed record SingleEntryStatementRow(string? Number, string Label, decimal? Current, decimal? Previous,
    bool Total);
