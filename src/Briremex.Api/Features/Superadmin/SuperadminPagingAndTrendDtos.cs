namespace Briremex.Api.Features.Superadmin;

/// <summary>Pagination envelope for superadmin lists.</summary>
public record PagedDto<T>(List<T> Items, int Total, int Page, int PageSize);

/// <summary>One weekly bucket of a trend, labelled by its week start.</summary>
public record WeekPointDto(string WeekStart, int Count);
/// <summary>
/// One recently created organization; OwnerEmail may be null.
/// </summary>
public record RecentOrganizationDto(Guid Id, string Name, DateTime CreatedAt,
    string? OwnerEmail, int Companies, int Users);
