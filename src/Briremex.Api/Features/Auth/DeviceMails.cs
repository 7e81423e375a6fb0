/*
 * Builds and sends Slovak notification e-mails about a user's device session: a newly signed-in
 * device, a sign-in from a new address, or a session logged out for suspected misuse. Compose
 * turns the mail kind and session into a subject and body, using PlatformLabel for the platform
 * name and LocalTime for the timestamp. SendAsync calls Compose, returns with only an information
 * log when mail is not configured, and logs delivery errors instead of rethrowing them.
 */
using Microsoft.Extensions.Logging;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Auth;

public static class DeviceMails
{
    public const string DevicesUrl = "https://app.ledger.example/settings/devices";

    /// <summary>
    /// Matching is exact and case-sensitive, so "Windows" or any unknown value is shown unchanged.
    /// </summary>
    public static string PlatformLabel(string platform) => platform switch
    {
        "windows" => "Windows",
        "macos" => "macOS",
        "linux" => "Linux",
        "android" => "Android",
        "ios" => "iOS",
        _ => platform,
    };

    public static (string Subject, string Body) Compose(DeviceMailKind kind, DeviceSession s, DateTime now)
    {
        var platform = PlatformLabel(s.Platform);
        // Falls back from IP with country, to IP alone, to an unknown-address text; a country
        // without an IP is never shown.
        var where = s.LastSeenIp is null ? "neznáma adresa" : s.LastSeenCountry is null ? $"IP {s.LastSeenIp}" : $"IP {s.LastSeenIp} ({s.LastSeenCountry})";
        // Any kind other than NewDevice or NewAddress gets the misuse wording.
        var (subject, text) = kind switch
        {
            DeviceMailKind.NewDevice => ($"Nové zariadenie: „{s.Name}“ ({platform})", "do vášho účtu v ledger.example sa prihlásilo nové zariadenie."),
            DeviceMailKind.NewAddress => ($"Zariadenie „{s.Name}“ sa prihlásilo z novej adresy", "vaše zariadenie obnovilo prihlásenie z inej adresy než naposledy."),
            _ => ($"Zariadenie „{s.Name}“ bolo odhlásené – možné zneužitie", "prihlásenie vášho zariadenia bolo použité opakovane, čo môže znamenať zneužitie. Zariadenie sme odhlásili; pri najbližšom spustení zmaže lokálne dáta."),
        };

        var body = $"Dobrý deň,\n\n{text}\n\nZariadenie: {s.Name}\nPlatforma: {platform}\nČas: {LocalTime(now)}\nAdresa: {where}\n\n"
            + $"Zariadenia spravujete v Nastavenia → Zariadenia: {DevicesUrl}\n\nAk ste to neboli vy, zmeňte si heslo a odhláste sa všade.\n\n"
            + "ledger.example – podvojné účtovníctvo v prehliadači";
        return (subject, body);
    }

    private static string LocalTime(DateTime utc)
    {
        try
        {
            // The now argument is read as UTC. If the host lacks this zone or its data is invalid,
            // the catch blocks print the UTC time with a " UTC" suffix.
            var cet = System.TimeZoneInfo.ConvertTimeFromUtc(utc, System.TimeZoneInfo.FindSystemTimeZoneById("Europe/Bratislava"));
            return cet.ToString("d. M. yyyy H:mm");
        }
        catch (System.TimeZoneNotFoundException) { return utc.ToString("d. M. yyyy H:mm") + " UTC"; }
        catch (System.InvalidTimeZoneException) { return utc.ToString("d. M. yyyy H:mm") + " UTC"; }
    }

    /// <summary>Chyba doručenia sa zaloguje a nezhodí požiadavku.</summary>
    public static async Task SendAsync(IMailSender mail, MailOptions options, ILogger log, DeviceMailKind kind,
        string email, DeviceSession s, DateTime now, CancellationToken ct)
    {
        var (subject, body) = Compose(kind, s, now);
        // The mail is composed even when it will not be sent.
        if (!options.IsConfigured)
        {
            log.LogInformation("Device e-mail {Kind} for session {Prefix} of user {UserId} not sent – e-mail is not configured",
                kind, s.Prefix, s.UserId);
            return;
        }

        try
        {
            // Goes to the user's address only, with an empty second address list.
            await mail.SendAsync(new MailMessageData(new[] { email }, Array.Empty<string>(), subject, body, null, "zariadenie"), ct);
        }
        catch (Exception ex)
        {
            // Catching every exception, cancellation through ct included, keeps a mail failure
            // from ending the caller's request.
            log.LogError(ex, "Device e-mail {Kind} to user {UserId} (session {Prefix}) failed", kind, s.UserId, s.Prefix);
        }
    }
}
