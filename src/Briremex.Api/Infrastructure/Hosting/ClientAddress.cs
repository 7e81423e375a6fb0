/*
 * Turns a client IP into a rate or grouping key, so that all hosts inside one IPv6 /64 network
 * share a single key.
 */
using System.Net;
using System.Net.Sockets;

namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>Key of a client address: IPv4 as is, IPv6 reduced to its /64 prefix.</summary>
public static class ClientAddress
{
    public const string Unknown = "unknown";

    public static string Key(IPAddress? ip)
    {
        if (ip is null) return Unknown;

        // Mapped addresses such as ::ffff:a.b.c.d are keyed as plain IPv4.
        if (ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();

        if (ip.AddressFamily != AddressFamily.InterNetworkV6) return ip.ToString();

        var bytes = ip.GetAddressBytes();
        // Zeroes the interface half, leaving only the 8-byte network prefix.
        Array.Clear(bytes, 8, 8);
        return new IPAddress(bytes) + "/64";
    }

    /// <summary>
    /// Null or empty gives Unknown, and text that isn't an IP is returned unchanged.
    /// </summary>
    public static string Key(string? ip) =>
        IPAddress.TryParse(ip, out var parsed) ? Key(parsed) : string.IsNullOrEmpty(ip) ? Unknown : ip;
}
