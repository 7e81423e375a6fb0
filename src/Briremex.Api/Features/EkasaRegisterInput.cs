/*
 * Immutable input record for an eKasa register; optional fields default to null, active true.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public record EkasaRegisterInput(
    string Code,
    string Name,
    EkasaRegisterKind Kind,
    Guid? CashRegisterId = null,
    string? Location = null,
    bool IsActive = true,
    string? Note = null
);
