/*
 * Reminder settings: minimum days and amount, a level limit, interval, due days for reminders and
 * penalties, interest mode, a commercial flag and level texts.
 */
namespace Briremex.Api.Domain;

public class ReminderSetting : CompanyEntity
{
    public int MinDays { get; set; }
    public decimal MinAmount { get; set; }
    public int MaxLevel { get; set; } = 3;
    public int IntervalDays { get; set; }
    public int DueDays { get; set; } = 7;
    public int PenaltyDueDays { get; set; } = 14;
    public ReminderInterestMode InterestMode { get; set; }
    public bool Commercial { get; set; }
    /// <summary>
    /// Only three level texts exist, matching the default MaxLevel of 3.
    /// </summary>
    public string? TextLevel1 { get; set; }
    public string? TextLevel2 { get; set; }
    public string? TextLevel3 { get; set; }
}
