/*
 * Immutable value records: a keyed, dated snapshot holding a read-only list of labelled events,
 * each with its own source link.
 */
namespace Briremex.Api.Features;

public record KauzisInsolvency(string Ico, string AsOf, IReadOnlyList<KauzisEvent> Events, string SourceUrl);

public record KauzisEvent(string Type, string Label, string Date, string SourceUrl);
