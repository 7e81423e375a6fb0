/*
 * Plain records carrying fiscal-year inputs and deleted-company details, compared by value.
 */
namespace Briremex.Api.Features;

/// <summary>
/// From and To are optional and default to null, so only Year is required.
/// </summary>
public record FiscalYearInput(int Year, DateOnly? From = null, DateOnly? To = null);

public record FiscalYearPeriodInput(DateOnly From, DateOnly To);

public record DeletedCompanyDto(
    Guid Id, string Name, string Ico,
    DateTime DeletedAt, DateTime PurgeAfter, string? DeletedBy, DateTime? ArchivedAt);
