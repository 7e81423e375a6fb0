/*
 * Supplies a company context that has no company: its id reads as Guid.Empty and requiring a
 * company throws.
 */
using Microsoft.EntityFrameworkCore;

namespace Briremex.Api.Infrastructure;

public static partial class InstanceLock
{
    private sealed class NoCompany : ICompanyContext
    {
        public Guid CompanyId => Guid.Empty;
        public Guid RequireCompany() => throw new InvalidOperationException("Zámok úlohy nepracuje s firmou.");
    }
}
