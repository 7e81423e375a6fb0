/*
 * Maps the DeviceSession entity to the DeviceSessions table. It caps the lengths of its text
 * columns and indexes the current token hash, the previous token hash and the owning user, so a
 * session can be looked up by any of them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Briremex.Api.Domain;

namespace Briremex.Api.Data.Configurations;

public sealed class DeviceSessionConfiguration : IEntityTypeConfiguration<DeviceSession>
{
    public void Configure(EntityTypeBuilder<DeviceSession> builder)
    {
        builder.ToTable("DeviceSessions");
        builder.Property(x => x.Name).HasMaxLength(80);
        builder.Property(x => x.Platform).HasMaxLength(16);
        builder.Property(x => x.ShellVersion).HasMaxLength(32);
        builder.Property(x => x.Prefix).HasMaxLength(16);
        builder.Property(x => x.TokenHash).HasMaxLength(64);
        builder.Property(x => x.PreviousTokenHash).HasMaxLength(64);
        builder.Property(x => x.LastSeenIp).HasMaxLength(64);
        builder.Property(x => x.LastSeenCountry).HasMaxLength(2);
        builder.Property(x => x.RevokedBy).HasMaxLength(320);
        builder.Property(x => x.RevokeReason).HasMaxLength(32);
        // The current hash must be unique across all sessions. The previous hash gets only a plain
        // index on the next line, so two sessions may share a value there.
        builder.HasIndex(x => x.TokenHash).IsUnique();
        builder.HasIndex(x => x.PreviousTokenHash);
        builder.HasIndex(x => x.UserId);
        // Deleting a user also deletes all of that user's sessions. User gets no navigation back
        // to them.
        builder.HasOne<User>().WithMany().HasForeignKey(x => x.UserId).OnDelete(DeleteBehavior.Cascade);
    }
}
