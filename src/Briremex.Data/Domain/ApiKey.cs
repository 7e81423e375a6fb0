/*
 * A company's API key, stored as a display prefix and a hash with its scope, creator and
 * timestamps.
 */
namespace Briremex.Api.Domain;

public class ApiKey : CompanyEntity
{
    public string Name { get; set; } = "";
    public string Prefix { get; set; } = "";
    public string KeyHash { get; set; } = "";
    public ApiKeyScope Scope { get; set; }
    public Guid? CreatedByUserId { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime? ExpiresAt { get; set; }
    public DateTime? LastUsedAt { get; set; }
    public DateTime? RevokedAt { get; set; }

    /// <summary>
    /// A key is usable only while it is not revoked and either has no expiry or expires strictly
    /// after now. A key whose ExpiresAt equals now is already unusable.
    /// </summary>
    public bool IsUsable(DateTime now) => RevokedAt is null && (ExpiresAt is null || ExpiresAt > now);
}
