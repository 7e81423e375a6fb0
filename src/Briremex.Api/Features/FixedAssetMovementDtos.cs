/*
 * Input for one dated, typed asset movement, with an optional document number.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public record AssetMovementInput(
    DateOnly Date,
    AssetMovementType Type,
    string Text,
    decimal Amount,
    string? DocumentNumber);
