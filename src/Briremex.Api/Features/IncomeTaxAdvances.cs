/*
 * Immutable positional record grouping an advance kind, its amount and its due dates.
 */
namespace Briremex.Api.Features;

public record IncomeTaxAdvances(string Kind, decimal Amount, List<DateOnly> DueDates);
