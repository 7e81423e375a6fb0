/*
 * A business trip order: employee, destination, purpose, departure and arrival times, transport
 * and vehicle, distance and fuel inputs, meals provided, expenses, advance and settlement with
 * their journal entries.
 */
namespace Briremex.Api.Domain;

public class TravelOrder : CompanyEntity
{
    public decimal AdvanceAmount { get; set; }
    public Guid? AdvanceJournalEntryId { get; set; }
    public DateOnly? ApprovedOn { get; set; }
    public DateTime ArrivalAt { get; set; }
    /// <summary>
    /// BreakfastsProvided, LunchesProvided and DinnersProvided are kept as plain integer counts.
    /// </summary>
    public int BreakfastsProvided { get; set; }
    public DateTime? CalculatedAt { get; set; }
    public decimal ConsumptionPer100Km { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime DepartureAt { get; set; }
    public string Destination { get; set; } = "";
    public int DinnersProvided { get; set; }
    public decimal DistanceKm { get; set; }
    public string EmployeeName { get; set; } = "";
    public decimal FuelPrice { get; set; }
    public int LunchesProvided { get; set; }
    public string? Note { get; set; }
    public string Number { get; set; } = "";
    public string Purpose { get; set; } = "";
    /// <summary>
    /// SettledCalculationJson keeps the settlement calculation as JSON text alongside SettledOn.
    /// </summary>
    public string? SettledCalculationJson { get; set; }
    public DateOnly? SettledOn { get; set; }
    public Guid? SettlementJournalEntryId { get; set; }
    public TravelOrderStatus Status { get; set; }
    public TravelTransport Transport { get; set; }
    public Guid? VehicleId { get; set; }
    public List<TravelExpense> Expenses { get; set; } = new();
}
