/*
 * Input record holds a name, optional description and string-keyed integer permissions; the output
 * record adds an id, user count and creation time.
 */
using System.ComponentModel;

namespace Briremex.Api.Features;

public record UserGroupInput(
    string Name,
    string? Description,
    Dictionary<string, int> Permissions);

public record UserGroupDto(
    Guid Id,
    string Name,
    string? Description,
    Dictionary<string, int> Permissions,
    int UserCount,
    DateTime CreatedAt);
