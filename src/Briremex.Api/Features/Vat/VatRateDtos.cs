/*
 * Immutable input record carrying a VAT rate's code, rate, name, validity dates and optional
 * accounts.
 */
using System;

namespace Briremex.Api.Features.Vat;

/// <summary>
/// Callers may omit the three trailing account arguments, which then default to null.
/// </summary>
public record VatRateInput(
    Guid? Id,
    string Code,
    decimal Rate,
    string Name,
    DateOnly ValidFrom,
    DateOnly? ValidTo,
    string? OutputAccount = null,
    string? InputAccount = null,
    string? UnclaimedAccount = null);
