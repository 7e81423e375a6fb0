using Briremex.Api.Domain;
using Briremex.Api.Data;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// Izolacja firm w obrębie organizacji.
/// Użytkownik z organizacją widzi i obsługuje firmę wyłącznie wtedy, gdy Company.OrganizationId
/// jest równe organizacji użytkownika. Administrator widzi firmy całego tenantu 1:1.
/// </summary>
public static class OrganisationScope
{
    /// <summary>
    /// True, gdy użytkownik sięga do firmy o podanym <paramref name="companyOrganisationId"/>:
    /// z organizacją → tylko firmy własnej organizacji; Admin / role korporacyjne → wszystkie firmy tenantu;
    /// pozostali → tylko firmy bez organizacji.
    /// </summary>
    public static bool ReachesCompany(User user, Guid? companyOrganisationId)
        => ReachesCompany(user.Role, user.OrganizationId, companyOrganisationId);

    /// <summary>Wariant dla wywołań bez instancji User (np. claims z tokenu).</summary>
    public static bool ReachesCompany(UserRole role, Guid? organisationId, Guid? companyOrganisationId)
    {
        // Membership outranks role: a user with an organisation, Admin included, reaches only that
        // organisation's companies, and never a company whose OrganizationId is null.
        if (organisationId is Guid own)
            return companyOrganisationId == own;
        if (role is UserRole.Admin or UserRole.Corporate or UserRole.Corporate2)
            return true;
        return companyOrganisationId == null;
    }

    /// <summary>
    /// True, gdy <paramref name="manager"/> zarządza użytkownikiem <paramref name="other"/>:
    /// z organizacją — tylko użytkownicy tej organizacji; Admin — wszyscy;
    /// pozostali — użytkownicy bez organizacji, poza Admin i Corporate.
    /// </summary>
    public static bool Manages(User manager, User other)
    {
        if (manager.OrganizationId is Guid own)
            return other.OrganizationId == own;
        if (manager.Role == UserRole.Admin)
            return true;
        // Only Admin and Corporate are excluded here, so Corporate2 users without an organisation
        // remain manageable.
        return other.OrganizationId == null
            && other.Role != UserRole.Admin
            && other.Role != UserRole.Corporate;
    }

    /// <summary>Filtruje firmy do organizacji użytkownika (brak organizacji — bez filtra dla ról uprzywilejowanych).</summary>
    public static IQueryable<Company> ReachableBy(this IQueryable<Company> companies, User? user, AppDbContext db)
    {
        // With no user the query stays unfiltered.
        if (user == null) return companies;
        if (user.OrganizationId is Guid own)
            companies = companies.Where(c => c.OrganizationId == own);
        else if (user.Role is not (UserRole.Admin or UserRole.Corporate or UserRole.Corporate2))
            companies = companies.Where(c => c.OrganizationId == null);
        // This narrows whatever the organisation filter left, so Corporate2 sees only companies
        // linked to it in UserCompanies, with or without an organisation.
        if (user.Role == UserRole.Corporate2)
        {
            // Copied to a local so the query captures a plain Guid instead of the user entity.
            var id = user.Id;
            companies = companies.Where(c => db.UserCompanies.Any(m => m.UserId == id && m.CompanyId == c.Id));
        }
        return companies;
    }

    /// <summary>Filtruje użytkowników do tej samej organizacji co menedżer (brak organizacji — Admin widzi wszystkich, pozostali użytkowników bez organizacji poza Admin i Corporate).</summary>
    public static IQueryable<User> ManagedBy(this IQueryable<User> users, User? manager)
    {
        if (manager == null) return users;
        if (manager.OrganizationId is Guid own)
            return users.Where(u => u.OrganizationId == own);
        // Must match the rules in Manages.
        if (manager.Role != UserRole.Admin)
            return users.Where(u => u.OrganizationId == null && u.Role != UserRole.Admin && u.Role != UserRole.Corporate);
        return users;
    }
}
