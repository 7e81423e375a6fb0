/*
 * Declares two immutable reminder-settings records; the second repeats every field of the first,
 * in the same order, and adds three default texts, a daily interest rate and a rate text.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features.Partners;

/// <summary>
/// As a record, two inputs compare equal when all eleven values match.
/// </summary>
public sealed record ReminderSettingsInput(
    int MinDays, decimal MinAmount, int MaxLevel, int IntervalDays, int DueDays, int PenaltyDueDays,
    ReminderInterestMode InterestMode, bool Commercial, string TextLevel1, string TextLevel2, string TextLevel3);

public sealed record ReminderSettingsDto(
    int MinDays, decimal MinAmount, int MaxLevel, int IntervalDays, int DueDays, int PenaltyDueDays,
    ReminderInterestMode InterestMode, bool Commercial, string TextLevel1, string TextLevel2, string TextLevel3,
    string DefaultText1, string DefaultText2, string DefaultText3,
    decimal InterestRatePerDay, string RateText);
