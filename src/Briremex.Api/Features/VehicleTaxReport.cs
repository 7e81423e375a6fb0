/*
 * Immutable records describing one year's vehicle tax report and, optionally, the journal entry it
 * was posted as.
 */
namespace Briremex.Api.Features;

public record VehicleTaxPosting(System.Guid JournalEntryId, int Number, System.DateOnly Date, decimal Amount, bool IsLocked);
/// <summary>
/// Identification and Posted default to null and both expected-tax amounts to zero when omitted.
/// </summary>
public record VehicleTaxReport(int Year, System.Collections.Generic.List<VehicleTaxRow> Rows, decimal Total,
    VehicleTaxAdvances Advances, System.DateOnly ReturnDue, string Note,
    VehicleTaxIdentification Identification = null, VehicleTaxPosting Posted = null,
    decimal ExpectedTax = 0m, decimal NextExpectedTax = 0m);
