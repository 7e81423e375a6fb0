namespace Briremex.Api.Features.Integrations.Vpds;

/// <summary>
/// Sekcia <c>Vpds</c>: príjem výberov, ktoré posiela Finančná správa (PDS), a ich odovzdanie partnerovi
/// (Vertec) cez <see cref="VpdsRelay"/>.
/// </summary>
public sealed class VpdsOptions
{
    /// <summary>Príjem a odovzdávanie zapnuté (na replike, deme a pod cestou hostingu sa vypína).</summary>
    public bool Enabled { get; set; }

    /// <summary>Kľúč FS na overenie podpisu tela (SHA-512 tela a kľúča); prázdny = telá idú do karantény.</summary>
    public string FsKey { get; set; } = "";

    /// <summary>
    /// A whitespace-only key counts as no key.
    /// </summary>
    public bool HasSigningKey => !string.IsNullOrWhiteSpace(FsKey);

    /// <summary>Koľko nepodpísaných tiel prijme karanténa z jednej adresy za deň.</summary>
    public int QuarantinePerAddressPerDay { get; set; } = 20;

    /// <summary>Adresa partnera, kam sa prijaté výbery odovzdávajú.</summary>
    public string? ForwardUrl { get; set; }

    /// <summary>Cieľ odovzdania: absolútna https adresa (http len na loopback), inak null.</summary>
    public Uri? Destination() =>
        Uri.TryCreate(ForwardUrl?.Trim(), UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttps || (uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback))
            ? uri
            : null;
}
