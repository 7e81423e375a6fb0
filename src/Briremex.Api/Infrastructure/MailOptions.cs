namespace Briremex.Api.Infrastructure;

/// <summary>
/// E-mail sender settings, bound from the <c>Mail</c> config section — so dev/on-prem use any SMTP
/// server (Mailpit on :1025 locally, a relay in on-prem) while prod uses Brevo over its HTTP API.
/// <c>Provider</c> selects the transport:
///   • "Smtp" (default) — <c>Host</c>/<c>Port</c>/<c>User</c>/<c>Password</c>/<c>UseSsl</c>
///   • "Brevo" — <c>ApiKey</c> (the REST key, NOT the SMTP password) + <c>ApiBaseUrl</c>.
/// In both, <c>From</c> is the envelope sender and <c>FromName</c> the display name.
/// </summary>
public class MailOptions
{
    /// <summary>
    /// The default "Smtp" keeps existing configs without a Provider key on the SMTP path.
    /// </summary>
    public string Provider { get; set; } = "Smtp";

    // Brevo transactional API (Provider = "Brevo").
    public string ApiKey { get; set; } = "";
    public string BrevoEndpoint => ApiBaseUrl.TrimEnd('/') + "/v3/smtp/email";

    public string ApiBaseUrl { get; set; } = "https://api.brevo.com";

    // SMTP transport (Provider = "Smtp").
    public string Host { get; set; } = "";
    /// <summary>
    /// With UseSsl true, 587 means TLS negotiated on a plain connection.
    /// </summary>
    public int Port { get; set; } = 587;
    public string User { get; set; } = "";
    public string Password { get; set; } = "";

    /// <summary>Envelope sender. <see cref="Sender"/> falls back to <see cref="User"/> when empty.</summary>
    public string From { get; set; } = "";
    /// <summary>Display name of the sender. Empty = plain address.</summary>
    public string FromName { get; set; } = "";
    public bool UseSsl { get; set; } = true;

    /// <summary>
    /// Case-insensitive. Any other value, including a misspelling, selects SMTP.
    /// </summary>
    public bool IsBrevo => string.Equals(Provider, "Brevo", StringComparison.OrdinalIgnoreCase);

    /// <summary>True when the chosen transport has enough config to attempt a send.</summary>
    public bool IsConfigured => IsBrevo
        ? !string.IsNullOrWhiteSpace(ApiKey) && !string.IsNullOrWhiteSpace(From)
        : !string.IsNullOrWhiteSpace(Host);

    /// <summary>
    /// Effective SMTP sender. <see cref="From"/> wins when set; otherwise the login
    /// <see cref="User"/> doubles as the From (the classic SMTP setup).
    /// </summary>
    public string Sender => string.IsNullOrWhiteSpace(From) ? User : From;
}
