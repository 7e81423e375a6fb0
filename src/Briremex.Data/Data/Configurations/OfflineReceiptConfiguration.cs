/*
 * Maps offline receipts to the OfflineReceipts table, limiting RequestHash to 64 characters.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Briremex.Api.Domain;

namespace Briremex.Api.Data.Configurations;

public sealed class OfflineReceiptConfiguration : IEntityTypeConfiguration<OfflineReceipt>
{
    public void Configure(EntityTypeBuilder<OfflineReceipt> b)
    {
        b.ToTable("OfflineReceipts");
        b.Property(x => x.RequestHash).HasMaxLength(64);
        // Each sequence number may occur once per company and lease. For example, Seq 5 under
        // lease L can be stored once, and Seq 5 under another lease is still allowed.
        b.HasIndex(x => new { x.CompanyId, x.LeaseId, x.Seq })
            .IsUnique();
    }
}
