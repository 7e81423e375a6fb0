namespace Briremex.Api.Features.SingleEntry;

/// <summary>
/// Save body: the slot→amount maps for both balance columns and metadata.
/// </summary>
/// <param name="Current">"Ku dňu" slot→amount map.</param>
/// <param name="Previous">Previous year's slot→amount map.</param>
/// <param name="PreviousMode">How the previous column is filled.</param>
/// <param name="CompiledOn">Accounting date the figures refer to.</param>
/// <param name="Revision">Optional revision marker.</param>
public sealed record SingleEntryStatementSave(
    Dictionary<string, decimal> Current,
    Dictionary<string, decimal> Previous,
    string PreviousMode,
    DateOnly? CompiledOn,
    Guid? Revision);
