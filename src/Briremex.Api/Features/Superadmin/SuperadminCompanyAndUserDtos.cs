using System;
using System.Collections.Generic;

namespace Briremex.Api.Features.Superadmin;

/// <summary>One company in the super-admin dashboard, with usage metrics.</summary>
public record CompanyRowDto(
    Guid Id,
    string Name,
    string Ico,
    Guid? OrganizationId,
    string? OrganizationName,
    string AccountingSystem,
    bool IsDemo,
    bool IsVatPayer,
    bool PayrollEnabled,
    int Users,
    int Documents,
    DateOnly? LastDocumentDate,
    string IntegrationStatus);

/// <summary>One user in the super-admin dashboard.</summary>
public record UserRowDto(
    Guid Id,
    string Email,
    string? Name,
    string Role,
    Guid? OrganizationId,
    string? OrganizationName,
    int Companies,
    bool EmailConfirmed,
    bool HasPassword,
    DateTime? LastLoginAt,
    DateTime CreatedAt);

/// <summary>
/// One organization in the super-admin dashboard, with its users and companies held as UserRowDto
/// and CompanyRowDto rows, so they share the dashboard's per-user and per-company fields.
/// </summary>
public record OrganizationDetailDto(Guid Id, string Name, DateTime CreatedAt,
    List<UserRowDto> Users, List<CompanyRowDto> Companies);

/// <summary>Role in the super-admin dashboard.</summary>
public record RoleInput(string Role);
