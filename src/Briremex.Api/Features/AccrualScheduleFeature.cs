
/*
 * Defines the data shapes for accrual scheduling: a request with two account numbers, month and
 * amount pairs and optional reference ids, a result of created entries, skipped strings and a
 * total, and a pending-month row.
 */
namespace Briremex.Api.Features;

public record AccrualMonthInput(string Month, decimal Amount);
/// <summary>
/// Text and every id parameter default to null, so callers may leave them out.
/// </summary>
public record AccrualScheduleInput(
    string AccountNumber,
    string AccrualAccount,
    List<AccrualMonthInput> Months,
    string? Text = null,
    System.Guid? PartnerId = null,
    System.Guid? CostCenterId = null,
    System.Guid? ProjectId = null,
    System.Guid? ActivityId = null,
    System.Guid? EmployeeId = null,
    System.Guid? SourceEntryId = null);

public record AccrualScheduleResult(
    List<EntryBrief> Created,
    List<string> Skipped,
    decimal Total);

public record AccrualPendingRow(
    Guid ScheduleId,
    Guid MonthId,
    string Month,
    decimal Amount,
    string AccountNumber,
    string AccrualAccount,
    string? Text,
    string PartnerName,
    string Status);
