/*
 * Stores one received offline command: its lease, device, user and sequence, client and receipt
 * times, request path and hash, and the recorded status, response body and location.
 */
namespace Briremex.Api.Domain;

// Id is the offline command id.
public class OfflineReceipt : CompanyEntity
{
    public Guid LeaseId { get; set; }
    public Guid DeviceId { get; set; }
    public Guid UserId { get; set; }
    public long Seq { get; set; }
    public DateTime ClientAt { get; set; }
    public DateTime ReceivedAt { get; set; }
    public DateTime? EffectiveDate { get; set; }
    public string Path { get; set; } = "";
    public string RequestHash { get; set; } = "";
    public int Status { get; set; }
    public string? Response { get; set; }
    public string? Location { get; set; }
    public DateTime? DiscardedAt { get; set; }
}
