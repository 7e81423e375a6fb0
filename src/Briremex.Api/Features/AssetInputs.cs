/*
 * Immutable records that carry asset details, a depreciation year and disposal details as input;
 * trailing parameters have defaults, so callers may omit them.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>
/// Opening depreciation amounts default to zero, and their year to null, when not given.
/// </summary>
public record AssetInput(
    string InventoryNumber,
    string Name,
    DateOnly AcquisitionDate,
    DateOnly InServiceDate,
    decimal AcquisitionPrice,
    int Group,
    DepreciationMethod Method,
    int? AccountingYears,
    string AssetAccount,
    string DepreciationAccount,
    string ExpenseAccount,
    string Note,
    string? Manufacturer = null, int? ProductionYear = null, string? SerialNumber = null,
    string? Kp = null, string? TaxClassItem = null,
    bool IsLeasedOut = false, bool IsPersonalUse = false,
    string? Location = null, string? ResponsiblePerson = null,
    Guid? CostCenterId = null, Guid? ProjectId = null,
    decimal OpeningTaxDepreciation = 0, decimal OpeningAccountingDepreciation = 0, int? OpeningDepreciationYear = null);

public record DepreciateInput(int Year);
/// <summary>
/// Only Date is required; reason, proceeds and document fields stay null when omitted.
/// </summary>
public record DisposeInput(DateOnly Date, string? Reason = null,
    string? ReasonCode = null, decimal? Proceeds = null,
    string? DocumentNumber = null, string? Note = null);
