/*
 * A company's fixed asset. It holds identification (inventory and serial number, location,
 * responsible person) and the asset, depreciation and expense accounts it uses. It also keeps
 * acquisition and in-service dates, the depreciation method and group, and separate accounting and
 * tax year counts, with its Movements and depreciation Plan.
 */
namespace Briremex.Api.Domain;

public class Asset : CompanyEntity
{
    public int AccountingYears { get; set; }
    public DateOnly AcquisitionDate { get; set; }
    public decimal AcquisitionPrice { get; set; }
    public string AssetAccount { get; set; } = "";
    public Guid? CostCenterId { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string DepreciationAccount { get; set; } = "";
    public DateOnly? DisposalDate { get; set; }
    public string ExpenseAccount { get; set; } = "";
    public int Group { get; set; }
    public DateOnly InServiceDate { get; set; }
    public string InventoryNumber { get; set; } = "";
    public bool IsLeasedOut { get; set; }
    public bool IsPersonalUse { get; set; }
    public string? Kp { get; set; }
    public string? Location { get; set; }
    public string? Manufacturer { get; set; }
    public DepreciationMethod Method { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    /// <summary>
    /// Opening depreciation is kept apart for accounting and tax, with the year it applies to held
    /// in OpeningDepreciationYear.
    /// </summary>
    public decimal OpeningAccountingDepreciation { get; set; }
    public int? OpeningDepreciationYear { get; set; }
    public decimal OpeningTaxDepreciation { get; set; }
    public int? ProductionYear { get; set; }
    public Guid? ProjectId { get; set; }
    public string? ResponsiblePerson { get; set; }
    public string? SerialNumber { get; set; }
    public AssetStatus Status { get; set; }
    public string? TaxClassItem { get; set; }
    public int TaxYears { get; set; }
    public List<AssetMovement> Movements { get; set; } = new();
    public List<DepreciationRow> Plan { get; set; } = new();
}
