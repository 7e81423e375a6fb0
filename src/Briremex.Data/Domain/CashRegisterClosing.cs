/*
 * Company-scoped closing record for one register (CashRegisterId) over a From–To range, numbered
 * by Number, with opening, income, expense and closing EUR sums, who closed it and when, optional
 * reopening stamps and optional FX evidence as JSON text.
 */
namespace Briremex.Api.Domain;

public class CashRegisterClosing : CompanyEntity
{
    public Guid CashRegisterId { get; set; }
    public int Number { get; set; }
    public DateOnly From { get; set; }
    public DateOnly To { get; set; }
    public decimal OpeningEur { get; set; }
    public decimal IncomeEur { get; set; }
    public decimal ExpenseEur { get; set; }
    public decimal ClosingEur { get; set; }
    public string? Note { get; set; }
    public DateTime ClosedAt { get; set; }
    public string ClosedBy { get; set; } = "";
    public DateTime? ReopenedAt { get; set; }
    public string? ReopenedBy { get; set; }
    public string? FxEvidenceJson { get; set; }
}
