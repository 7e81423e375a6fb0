/*
 * Per-user token row with TokenHash and Purpose, a CreatedAt that starts at UTC now, an ExpiresAt
 * that must be set, and a nullable UsedAt.
 */
namespace Briremex.Api.Domain;

public class LoginToken
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string TokenHash { get; set; } = "";
    public LoginTokenPurpose Purpose { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime ExpiresAt { get; set; }
    public DateTime? UsedAt { get; set; }
}
