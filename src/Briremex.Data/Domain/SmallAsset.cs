/*
 * Records a small asset: inventory number, acquisition date and document, price and quantity,
 * location, responsible person, serial number, status and an optional disposal date and reason.
 */
namespace Briremex.Api.Domain;

public class SmallAsset : CompanyEntity
{
    public DateOnly AcquisitionDate { get; set; }
    public string? AcquisitionDocument { get; set; }
    /// <summary>
    /// DisposalDate and DisposalReason are nullable and this class does not tie them to Status.
    /// </summary>
    public DateOnly? DisposalDate { get; set; }
    public string? DisposalReason { get; set; }
    public string InventoryNumber { get; set; } = "";
    public bool IsIntangible { get; set; }
    public string? Location { get; set; }
    public string Name { get; set; } = "";
    public string? Note { get; set; }
    public decimal Price { get; set; }
    public decimal Quantity { get; set; }
    public string? ResponsiblePerson { get; set; }
    public string? SerialNumber { get; set; }
    public SmallAssetStatus Status { get; set; }
}
