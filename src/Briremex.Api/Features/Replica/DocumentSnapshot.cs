/*
 * Bundles a schema string, device and company ids, a user, and string-keyed untyped JSON values.
 */
using System.Text.Json;

namespace Briremex.Api.Features.Replica;

public sealed record DocumentSnapshot(
    string Schema,
    Guid DeviceId,
    UserDto User,
    Guid CompanyId,
    Dictionary<string, JsonElement> Tables);
