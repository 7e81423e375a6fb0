/*
 * Positional records that carry input for creating an instalment plan and for posting, paying and
 * posting due instalments; any member left out defaults to null or false.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// When Frequency is left out, default gives the InstalmentFrequency member whose value is zero.
/// </summary>
public record InstalmentPlanInput(string Number, string Name, Guid? PartnerId, InstalmentKind Kind, string ContractNumber, decimal TotalPrincipal, decimal InterestTotal, decimal VatTotal, DateOnly StartDate, int Count, InstalmentFrequency Frequency = default, string? Account = null, string? Note = null, string? VatRateCode = null);

public record InstalmentPostInput(DateOnly? Date = null);

public record InstalmentPayInput(DateOnly? Date = null, bool Book = false, string? MoneyAccount = null);

public record InstalmentPostDueInput(DateOnly? AsOf = null);
