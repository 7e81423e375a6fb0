namespace Briremex.Api.Domain;

public class PostingRule : CompanyEntity
{
    public string BankAccount { get; set; } = "";
    public string CashAccount { get; set; } = "";
    public string DefaultExpenseAccount { get; set; } = "";
    public string DefaultRevenueAccount { get; set; } = "";
    public DocumentType DocumentType { get; set; }
    public string PayableAccount { get; set; } = "";
    public string ReceivableAccount { get; set; } = "";
    public string VatInputAccount { get; set; } = "";
    public string VatOutputAccount { get; set; } = "";
}
