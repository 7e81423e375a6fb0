/*
 * Positional records that hold instalment plan data: a full plan snapshot with its instalment
 * lines and progress figures, a result pairing a posted count with such a snapshot, and a compact
 * per-plan summary with its own posted count.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Next to the plan's terms it holds progress figures (posted, paid, remaining, next due date).
/// VatRateCode comes last because C# requires optional parameters at the end, so callers may leave
/// it out and get null.
/// </summary>
public record InstalmentPlanDto(
    Guid                                  Id,
    string                                Number,
    string                                Name,
    Guid?                                 PartnerId,
    string?                               PartnerName,
    InstalmentKind                        Kind,
    string?                               ContractNumber,
    decimal                               TotalPrincipal,
    decimal                               InterestTotal,
    decimal                               VatTotal,
    decimal                               Total,
    DateOnly                              StartDate,
    int                                   Count,
    InstalmentFrequency                   Frequency,
    string?                               Account,
    InstalmentPlanStatus                  Status,
    string?                               Note,
    int                                   PostedCount,
    int                                   PaidCount,
    decimal                               PaidTotal,
    decimal                               Remaining,
    DateOnly?                             NextDueDate,
    DateTime                              CreatedAt,
    List<InstalmentDto>                   Instalments,
    string?                               VatRateCode = null);

/// <summary>
/// Posted is a plain count kept next to the plan snapshot, and nothing here ties it to the plan's
/// own PostedCount.
/// </summary>
public record InstalmentPostDueResult(
    int                Posted,
    InstalmentPlanDto  Plan);

/// <summary>
/// Holds only identity, naming and a count, without instalment lines, so it is a light way to
/// report one plan.
/// </summary>
public record InstalmentPostDuePlan(
    Guid    Id,
    string  Number,
    string  Name,
    int     Posted);
