/*
 * Immutable record that refers to a journal entry by id, with its number, date, amount and locked
 * flag.
 */
namespace Briremex.Api.Features;

public record IncomeTaxPosting(Guid JournalEntryId, int Number, DateOnly Date, decimal Amount, bool IsLocked);
