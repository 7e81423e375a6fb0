/*
 * A named user group whose permissions are stored as JSON text.
 */
namespace Briremex.Api.Domain;

public class UserGroup
{
    public Guid Id { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string? Description { get; set; }
    public string Name { get; set; } = "";
    public string PermissionsJson { get; set; } = "";
}
