using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Demo;

/// <summary>Scope for the anonymous public config/chart endpoints in demo mode. Always Demo's id.</summary>
public partial class DemoCompanyScope : ICompanyContext
{
    public Guid RequireCompany()
    {
        // An empty id means the demo company is unset, so callers never receive Guid.Empty.
        return CompanyId == Guid.Empty ? throw ApiException.BadRequest("Demo spoločnosť nie je nastavená.") : CompanyId;
    }
}
