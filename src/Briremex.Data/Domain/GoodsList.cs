/*
 * Company-scoped list for one partner, with Number plus Sequence and Year, a Date, an optional
 * period range, Status, net, VAT and gross totals, and an optional invoice link. Its rows are in
 * Lines, each carrying a GoodsListId.
 */
namespace Briremex.Api.Domain;

public class GoodsList : CompanyEntity
{
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateOnly Date { get; set; }
    public Guid? InvoiceId { get; set; }
    public string? InvoiceNumber { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public Guid PartnerId { get; set; }
    public string PartnerName { get; set; } = "";
    public DateOnly? PeriodFrom { get; set; }
    public DateOnly? PeriodTo { get; set; }
    public int Sequence { get; set; }
    public GoodsListStatus Status { get; set; }
    public decimal TotalGross { get; set; }
    public decimal TotalNet { get; set; }
    public decimal TotalVat { get; set; }
    public string? Transport { get; set; }
    /// <summary>
    /// UpdatedAt starts at UTC now, and nothing in this type changes it afterwards.
    /// </summary>
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
    public int Year { get; set; }
    public List<GoodsListLine> Lines { get; set; } = new();
}
