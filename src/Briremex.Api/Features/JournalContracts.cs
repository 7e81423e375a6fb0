using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Tělo POST /api/eu/journal – manuální zápis (má-dáti/dal).</summary>
public record JournalEntryInput(DateOnly Date, string Description, List<JournalLineDto> Lines,
    Guid? PartnerId = null, string? VariableSymbol = null, string? SpecificSymbol = null,
    string? Currency = "EUR", decimal? ExchangeRate = 1, string? RecordedBy = null,
    string? PostedBy = null, string? ApprovedBy = null, JournalPeriod? Period = null,
    bool? ExcludeFromSaldo = null, string? CorrectionReason = null);

/// <summary>Tělo POST /api/eu/journal/{id}/cancel – zrušení účetního dokladu stornem.</summary>
public record JournalCancelInput(string? Reason = null, DateOnly? Date = null);

/// <summary>Pevný slovník povolených měn účetního deníku.</summary>
public static class JournalCurrencies
{
    /// <summary>
    /// ISO 4217 codes; EUR is listed first and matches the default Currency of JournalEntryInput.
    /// </summary>
    public static readonly string[] All = ["EUR", "CZK", "USD", "GBP", "PLN", "HUF"];
}
