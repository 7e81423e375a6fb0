/*
 * Holds, per document type, the accounts used for posting: receivable, payable, VAT input and
 * output, bank, cash and default revenue and expense.
 */
namespace Briremex.Api.Domain;

public class PostingRule : CompanyEntity
{
    /// <summary>
    /// Every account starts with a built-in default code that the initializers apply only when a
    /// rule is constructed.
    /// </summary>
    public string BankAccount { get; set; } = "221.000";
    public string CashAccount { get; set; } = "211.000";
    public string DefaultExpenseAccount { get; set; } = "504.000";
    public string DefaultRevenueAccount { get; set; } = "604.000";
    public DocumentType DocumentType { get; set; }
    public string PayableAccount { get; set; } = "321.000";
    public string ReceivableAccount { get; set; } = "311.000";
    public string VatInputAccount { get; set; } = "343.100";
    public string VatOutputAccount { get; set; } = "343.000";
}
