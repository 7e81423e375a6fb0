/*
 * One expense on a travel order, with kind, amount, note and a flag marking computed amounts.
 */
namespace Briremex.Api.Domain;

public class TravelExpense
{
    public Guid Id { get; set; }
    public decimal Amount { get; set; }
    public bool IsComputed { get; set; }
    public TravelExpenseKind Kind { get; set; }
    public string? Note { get; set; }
    public Guid TravelOrderId { get; set; }
}
