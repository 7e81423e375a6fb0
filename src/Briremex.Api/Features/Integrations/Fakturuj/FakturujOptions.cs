namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>
/// Sekcia <c>Fakturuj</c>: adresa REST API fakturuj.si a plán synchronizácie na pozadí
/// (<see cref="FakturujSyncJob"/>). Kľúč API má každá firma vlastný (nastavenia napojenia).
/// </summary>
public sealed class FakturujOptions
{
    /// <summary>
    /// Fallback when configuration gives no BaseUrl. The API key is never set here; each company's
    /// connection holds its own.
    /// </summary>
    public const string DefaultBaseUrl = "https://api.fakturuj.si";

    /// <summary>Adresa REST API fakturuj.si.</summary>
    public string BaseUrl { get; set; } = DefaultBaseUrl;

    /// <summary>Čas nočného úplného behu (HH:mm) v <see cref="TimeZone"/>; prázdne = nočný beh vypnutý.</summary>
    public string? DailyAt { get; set; } = "02:00";

    /// <summary>Časové pásmo nočného behu.</summary>
    public string TimeZone { get; set; } = "Europe/Bratislava";

    /// <summary>Priebežná synchronizácia všetkých napojení každých N minút; 0 = vypnutá.</summary>
    public int SyncEveryMinutes { get; set; }
}
