/*
 * Maps offline leases to the OfflineLeases table, indexing them by company and expiry time and
 * making each LeaseId unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Briremex.Api.Domain;

namespace Briremex.Api.Data.Configurations;

public sealed class OfflineLeaseConfiguration : IEntityTypeConfiguration<OfflineLease>
{
    public void Configure(EntityTypeBuilder<OfflineLease> b)
    {
        b.ToTable("OfflineLeases");

        b.HasIndex(x => new { x.CompanyId, x.ExpiresAt });

        // LeaseId must be unique across all companies, not just within one.
        b.HasIndex(x => x.LeaseId)
            .IsUnique();
    }
}
