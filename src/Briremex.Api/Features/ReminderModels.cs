/*
 * Immutable records for reminders: a request, per-document overdue lines, per-partner candidates
 * with totals and levels, and a batch wrapping candidates with its date and interest settings.
 */
using Briremex.Api.Domain;

namespace Briremex.Api.Features;

public record ReminderInput(Guid PartnerId, int Level, DateOnly? AsOf, List<Guid> DocumentIds, string? Note);
public record ReminderDocDto(Guid DocumentId, string DocumentNumber, DateOnly DueDate, decimal Outstanding, int DaysOverdue, decimal Interest);
/// <summary>
/// Record equality compares the Documents list by reference, so candidates holding equal entries in
/// separate lists are unequal.
/// </summary>
public record ReminderCandidate(
    Guid PartnerId, string PartnerName, string? Email,
    List<ReminderDocDto> Documents,
    decimal Total, decimal Interest,
    int LastLevel, DateOnly? LastReminderDate,
    int NextLevel, bool Eligible);
public record ReminderCandidates(
    DateOnly AsOf, int MinDays, ReminderInterestMode InterestMode,
    decimal InterestRatePerDay, string RateText,
    List<ReminderCandidate> Partners);
