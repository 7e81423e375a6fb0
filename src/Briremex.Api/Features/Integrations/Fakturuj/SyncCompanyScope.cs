/*
 * Gives sync code a fixed company context: the company id passed to the constructor and a constant
 * user email.
 */
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Integrations.Fakturuj;

public sealed class SyncCompanyScope : ICompanyContext
{
    public const string User = "fakturuj.si";

    private readonly Guid _companyId;
    public SyncCompanyScope(Guid companyId)
    {
        _companyId = companyId;
    }

    public Guid CompanyId => _companyId;
    /// <summary>
    /// Returns the stored id with no check, so it never fails.
    /// </summary>
    public Guid RequireCompany() => _companyId;
    public string UserEmail => User;
}
