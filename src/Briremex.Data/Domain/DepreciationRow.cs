/*
 * Row for an asset (AssetId) and a Year holding accounting and tax amounts, the residual after it,
 * and posting state with an optional journal entry; it has no CompanyId.
 */
namespace Briremex.Api.Domain;

public class DepreciationRow
{
    public Guid Id { get; set; }
    public decimal AccountingAmount { get; set; }
    public Guid AssetId { get; set; }
    public Guid? JournalEntryId { get; set; }
    public bool Posted { get; set; }
    public decimal PostedAmount { get; set; }
    public decimal ResidualAfter { get; set; }
    public decimal TaxAmount { get; set; }
    public bool TaxApplied { get; set; }
    public int Year { get; set; }
}
