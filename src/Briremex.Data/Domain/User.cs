/*
 * An application user with email, name, password hash, role, optional group and organization, and
 * times for creation, email confirmation, last login and deactivation.
 */
namespace Briremex.Api.Domain;

public class User
{
    public Guid Id { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string Email { get; set; } = "";
    public Guid? GroupId { get; set; }
    public string Name { get; set; } = "";
    public string PasswordHash { get; set; } = "";
    public UserRole Role { get; set; }
    public Guid? OrganizationId { get; set; }
    public DateTime? EmailConfirmedAt { get; set; }
    public DateTime? LastLoginAt { get; set; }
    public DateTime? DeactivatedAt { get; set; }
    /// <summary>
    /// SecurityStamp starts as an empty string; PreferencesJson holds optional preferences as JSON
    /// text.
    /// </summary>
    public string SecurityStamp { get; set; } = "";
    public string? PreferencesJson { get; set; }
}
