/*
 * One movement of a valuable type: direction, quantity, unit value, total, counter account, text,
 * optional partner and employee, and an optional journal entry.
 */
namespace Briremex.Api.Domain;

public class ValuableMovement : CompanyEntity
{
    public string CounterAccount { get; set; } = "";
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateOnly Date { get; set; }
    public ValuableDirection Direction { get; set; }
    public string? EmployeeName { get; set; }
    public Guid? JournalEntryId { get; set; }
    /// <summary>
    /// Number is an int here, unlike the string numbers on other documents.
    /// </summary>
    public int Number { get; set; }
    public Guid? PartnerId { get; set; }
    public decimal Quantity { get; set; }
    public string Text { get; set; } = "";
    public decimal Total { get; set; }
    public Guid TypeId { get; set; }
    public decimal UnitValue { get; set; }
}
