/*
 * Maps the ApiKey entity to the ApiKeys table. It caps the lengths of its text columns, keeps each
 * key hash unique and indexes keys by company.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Briremex.Api.Domain;

namespace Briremex.Api.Data.Configurations;

public sealed class ApiKeyConfiguration : IEntityTypeConfiguration<ApiKey>
{
    public void Configure(EntityTypeBuilder<ApiKey> builder)
    {
        builder.ToTable("ApiKeys");
        builder.Property(x => x.Name).HasMaxLength(80);
        builder.Property(x => x.Prefix).HasMaxLength(16);
        builder.Property(x => x.KeyHash).HasMaxLength(64);
        builder.HasIndex(x => x.KeyHash).IsUnique();
        builder.HasIndex(x => x.CompanyId);
        // When the creating user is deleted, the key stays and its CreatedByUserId becomes null.
        // WithMany() with no argument leaves User without a collection of its keys.
        builder.HasOne<User>().WithMany().HasForeignKey(x => x.CreatedByUserId).OnDelete(DeleteBehavior.SetNull);
    }
}
