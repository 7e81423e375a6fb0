/*
 * Company-scoped return data for one Year: decimal inputs such as loss deduction, paid advances
 * and minimum tax difference, several JSON text fields, NonDeductibleAccounts as one string, and
 * an UpdatedAt with no default.
 */
namespace Briremex.Api.Domain;

public class IncomeTaxReturn : CompanyEntity
{
    public string AdjustmentsJson { get; set; } = "";
    public bool DisabledEmployeesShare { get; set; }
    public decimal LossDeduction { get; set; }
    public string LossDeductionsJson { get; set; } = "";
    public string MinimumTaxCreditsJson { get; set; } = "";
    public decimal MinimumTaxDifference { get; set; }
    public string? MinimumTaxExemption { get; set; }
    public string NonDeductibleAccounts { get; set; } = "";
    public string? Note { get; set; }
    public decimal PaidAdvances { get; set; }
    public DateTime UpdatedAt { get; set; }
    public int Year { get; set; }
}
