/*
 * A SzcpEntity that adds an optional Email and Position.
 */
namespace Briremex.Api.Domain;

public class Employee : SzcpEntity
{
    public string? Email { get; set; }
    public string? Position { get; set; }
}
