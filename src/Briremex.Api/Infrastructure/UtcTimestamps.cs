using System.Text.Json.Serialization.Metadata;

namespace Briremex.Api.Infrastructure;

/// <summary>
/// Serializes every <see cref="DateTime"/> as UTC instead of local time. Values that reach the API
/// as <see cref="DateTimeKind.Unspecified"/> would otherwise be emitted without a Z suffix.
/// Local values are converted to UTC; all others are marked as UTC unchanged.
/// </summary>
public static class UtcTimestamps
{
    public static void Modify(JsonTypeInfo info)
    {
        // Only object contracts carry properties to rewrite.
        if (info.Kind != JsonTypeInfoKind.Object) return;

        foreach (var property in info.Properties)
        {
            var get = property.Get;
            if (get is null) continue;

            // One getter serves both types: a boxed DateTime? arrives as DateTime or null, and
            // null stays null.
            if (property.PropertyType == typeof(DateTime))
                property.Get = obj => get(obj) is DateTime value ? Utc(value) : null;
            else if (property.PropertyType == typeof(DateTime?))
                property.Get = obj => get(obj) is DateTime value ? Utc(value) : null;
        }
    }

    /// <summary>
    /// Unspecified keeps its clock digits, so 10:00 becomes 10:00Z unshifted.
    /// </summary>
    public static DateTime Utc(DateTime value)
        => value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : DateTime.SpecifyKind(value, DateTimeKind.Utc);
}
