/*
 * Stores an offline lease: device, user, acquisition and expiry times, an optional release time
 * and a last sequence number.
 */
namespace Briremex.Api.Domain;

public class OfflineLease : CompanyEntity
{
    public Guid LeaseId { get; set; }
    public Guid DeviceId { get; set; }
    public Guid UserId { get; set; }
    public DateTime AcquiredAt { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime? ReleasedAt { get; set; }
    public long LastSeq { get; set; }
}
