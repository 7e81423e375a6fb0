
/*
 * Records that carry requests for bulk edits to journal entries, each bounded by a JournalScope,
 * and the counts returned afterwards. Each optional value sits beside its own boolean flag, so a
 * null value and a field left out of the request have different shapes.
 */
namespace Briremex.Api.Features;

public record SignaturesInput(
    JournalScope Scope,
    bool SetRecordedBy = false, string? RecordedBy = null,
    bool SetPostedBy = false, string? PostedBy = null,
    bool SetApprovedBy = false, string? ApprovedBy = null);

public record ChangeAccountInput(JournalScope Scope, string OldAccount, string NewAccount);

/// <summary>
/// Flags and OnlyEmpty default to false.
/// </summary>
public record SzcpChangeInput(
    JournalScope Scope,
    string? Account = null,
    bool SetCostCenter = false, Guid? CostCenterId = null,
    bool SetProject = false, Guid? ProjectId = null,
    bool SetActivity = false, Guid? ActivityId = null,
    bool SetEmployee = false, Guid? EmployeeId = null,
    bool OnlyEmpty = false);

/// <summary>
/// Doplnit/Přepsat pro `vat_sum_type` + KV.
/// Cíl je text na řádkové úrovni — žádná FK.
/// </summary>
public record VatSumTypeChangeInput(
    JournalScope Scope,
    string? Account = null,
    bool SetVatSumType = false, string? VatSumType = null,
    bool SetKvSection = false, string? KvSection = null,
    bool OnlyEmpty = false);

/// <summary>
/// Counts of entries and lines, plus the skipped items.
/// </summary>
public record BulkResultDto(int Entries, int Lines, List<BulkSkipped> Skipped);
