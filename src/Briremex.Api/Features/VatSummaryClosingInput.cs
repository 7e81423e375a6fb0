/*
 * Input for closing a VAT summary period, with an optional kind and note.
 */
namespace Briremex.Api.Features;

public record VatSummaryClosingInput(DateOnly PeriodFrom, DateOnly PeriodTo, string? Kind = null, string? Note = null);
