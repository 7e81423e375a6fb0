/*
 * Declares immutable records passed through the e-kasa features: a receipt input, a register
 * summary with receipt usage figures, and a delete result.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Every parameter defaults to null, so a caller may pass none or only the receipt fields it has.
/// </summary>
public record EkasaReceiptInput(
    Guid? EkasaRegisterId = null,
    string? EkasaReceiptId = null,
    EkasaPaidBy? EkasaPaidBy = null,
    DateTime? EkasaSentAt = null);

public record EkasaRegisterDto(
    Guid Id,
    string Code,
    string Name,
    EkasaRegisterKind Kind,
    Guid? CashRegisterId,
    string? CashRegisterCode,
    string? Location,
    bool IsActive,
    string? Note,
    int ReceiptCount,
    bool IsUsed);

public sealed record EkasaRegisterDeleteResult(bool Deactivated);
