/*
 * Per-user device session row with no CompanyId: device name, platform and shell version, a Prefix
 * and a TokenHash (the type has no field for the token itself), an optional previous hash with its
 * own end of validity, last-seen data, expiry, revocation stamps, and wipe and replication flags.
 * CreatedAt starts at UTC now, while ExpiresAt has no default and stays at DateTime's default
 * until it is set.
 */
namespace Briremex.Api.Domain;

public class DeviceSession
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string Name { get; set; } = "";
    public string Platform { get; set; } = "";
    public string? ShellVersion { get; set; }
    public string Prefix { get; set; } = "";
    public string TokenHash { get; set; } = "";
    public string? PreviousTokenHash { get; set; }
    public DateTime? PreviousValidUntil { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? LastSeenAt { get; set; }
    public DateTime? LastSequenceAt { get; set; }
    public string? LastSeenIp { get; set; }
    public string? LastSeenCountry { get; set; }
    public DateTime? AddressMailSentAt { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime? RevokedAt { get; set; }
    public string? RevokedBy { get; set; }
    public string? RevokeReason { get; set; }
    public bool WipeRequested { get; set; }
    public bool ReplicaEnabled { get; set; }
    public bool AuditReplication { get; set; }
}
