namespace Briremex.Api.Domain;

public class Organization
{
    // Registration.NewAccount hands org.Id to the new user before the organization is added.
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    /// <summary>
    /// CreatedAt defaults to the UTC time of construction.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
