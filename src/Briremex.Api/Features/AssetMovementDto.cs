/*
 * Immutable positional record holding one asset movement, with an optional document number and
 * journal entry ID.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public record AssetMovementDto(
    Guid Id,
    DateOnly Date,
    AssetMovementType Type,
    string Text,
    decimal Amount,
    string? DocumentNumber,
    bool Generated,
    Guid? JournalEntryId);
