using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

public sealed partial class CompanyPurgeJob : BackgroundService
{
    /// <summary>Scope for the purge job, optionally bound to a single company.</summary>
    private sealed class JobCompanyScope(Guid? id) : ICompanyContext
    {
        public Guid CompanyId => id ?? Guid.Empty;
        /// <summary>
        /// RequireCompany throws when the scope was opened without an id, as for the due-company
        /// search.
        /// </summary>
        public Guid RequireCompany() => id ?? throw new InvalidOperationException("The purge job has no company scope here.");
    }
}
