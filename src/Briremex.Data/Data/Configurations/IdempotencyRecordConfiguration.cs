/*
 * Maps idempotency records to the IdempotencyRecords table, caps the text lengths of key,
 * fingerprint, request hash and location, and indexes records by company and key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Briremex.Api.Domain;

namespace Briremex.Api.Data.Configurations;

public sealed class IdempotencyRecordConfiguration : IEntityTypeConfiguration<IdempotencyRecord>
{
    public void Configure(EntityTypeBuilder<IdempotencyRecord> builder)
    {
        builder.ToTable("IdempotencyRecords");
        builder.Property(x => x.Key).HasMaxLength(128);
        builder.Property(x => x.Fingerprint).HasMaxLength(200);
        builder.Property(x => x.RequestHash).HasMaxLength(64);
        builder.Property(x => x.Location).HasMaxLength(400);
        // Uniqueness is per company, not global: the same Key may appear under different CompanyId
        // values, but a second insert with the same pair fails in the database.
        builder.HasIndex(x => new { x.CompanyId, x.Key }).IsUnique();
    }
}
