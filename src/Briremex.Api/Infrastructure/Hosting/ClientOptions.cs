using System.ComponentModel.DataAnnotations;

namespace Briremex.Api.Infrastructure.Hosting;

/// <summary>Settings of the client applications: shell versions and download links.</summary>
public class ClientOptions
{
    public string? MinShellVersion { get; set; }

    public string? LatestShellVersion { get; set; }

    /// <summary>
    /// Starts non-null, so callers can read Downloads even when configuration omits it.
    /// </summary>
    public ClientDownloadOptions Downloads { get; set; } = new();
}
