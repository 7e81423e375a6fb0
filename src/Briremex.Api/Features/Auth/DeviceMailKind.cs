namespace Briremex.Api.Features.Auth;

/// <summary>Why the owner of a device session gets an e-mail (<see cref="DeviceMails"/>).</summary>
public enum DeviceMailKind { NewDevice, NewAddress, TokenReuse }

/// <summary>The platforms of the desktop and mobile shell.</summary>
public static class DevicePlatforms
{
    /// <summary>
    /// Lowercase only. IsKnown matches exactly, so callers lowercase the input first.
    /// </summary>
    public static readonly string[] All = ["windows", "macos", "linux", "android", "ios"];

    public static bool IsKnown(string platform) => All.Contains(platform);
}
