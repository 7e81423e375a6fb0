namespace Briremex.Api.Features;

/// <summary>
/// A line in the flat ŠÚCP export: one journal line expanded with its
/// entry's metadata.
/// </summary>
public record SzcpReportLine(
    DateOnly Date,
    int EntryNumber,
    Guid EntryId,
    string? DocumentNumber,
    string AccountNumber,
    string AccountName,
    string? Text,
    decimal Debit,
    decimal Credit);
