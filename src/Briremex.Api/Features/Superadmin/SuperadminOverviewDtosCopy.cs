/*
 * Immutable positional records carrying platform-wide counts and per-organization rows as plain
 * data, with no logic.
 */
namespace Briremex.Api.Features.Superadmin;

/// <summary>
/// As a record, equality compares every count but compares the two lists by reference, not
/// contents.
/// </summary>
public record SuperadminOverviewDto(
    int Organizations,
    int Companies, int DemoCompanies, int DoubleEntryCompanies, int SingleEntryCompanies,
    int PayrollCompanies, int VatPayers,
    int Users, int Admins, int ActiveUsers7d, int ActiveUsers30d, int NewUsers30d,
    int Documents, int Documents30d, int JournalEntries, int OpenTickets,
    int Mails24h, int MailsFailed7d, int Integrations, int IntegrationsWithError,
    List<WeekPointDto> SignupsByWeek,
    List<RecentOrganizationDto> RecentOrganizations);

/// <summary>
/// Name, OwnerEmail and LastLoginAt may be null, so consumers must handle them.
/// </summary>
public record OrganizationRowDto(
    Guid Id, string? Name, DateTime CreatedAt,
    int Users, int Companies, string? OwnerEmail, DateTime? LastLoginAt, int Documents);
