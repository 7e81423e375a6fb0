using Briremex.Api.Domain;

namespace Briremex.Api.Features;

/// <summary>Response DTO dla FA Asset.</summary>
public record AssetDto(
    Guid Id,
    string InventoryNumber,
    string Name,
    DateOnly AcquisitionDate,
    DateOnly InServiceDate,
    decimal AcquisitionPrice,
    int Group,
    DepreciationMethod Method,
    int TaxYears,
    int AccountingYears,
    string AssetAccount,
    string DepreciationAccount,
    string ExpenseAccount,
    decimal ResidualValue,
    decimal DepreciatedTotal,
    AssetStatus Status,
    DateOnly? DisposalDate,
    string? Note,
    List<DepreciationRowDto> Plan,
    string? Manufacturer,
    int? ProductionYear,
    string? SerialNumber,
    string? Kp,
    string? TaxClassItem,
    bool IsLeasedOut,
    bool IsPersonalUse,
    string? Location,
    string? ResponsiblePerson,
    decimal TaxDepreciatedTotal,
    decimal TaxResidualValue,
    List<AssetMovementDto> Movements,
    Guid? CostCenterId = null,
    Guid? ProjectId = null,
    decimal OpeningTaxDepreciation = 0m,
    decimal OpeningAccountingDepreciation = 0m,
    int? OpeningDepreciationYear = null
);
