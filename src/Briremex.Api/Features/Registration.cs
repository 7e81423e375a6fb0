using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;
using Briremex.Api.Domain;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>
/// Self-service registration and passwordless sign-in: e-mail normalization, one-time link tokens
/// (only their hashes are stored), new accounts and the mails that carry the links.
/// </summary>
public static class Registration
{
    public const string AgreementVersion = "1.0";
    public const string AgreementEntity = "RegistrationAgreement";

    /// <summary>Prefix of a registration token's payload.</summary>
    public const string RegistrationPrefix = "register.";

    /// <summary>Where the legal texts live; appended to registration and invitation mails.</summary>
    private const string LegalUrls =
        "Obchodné podmienky: https://www.briremex.example/pravne/obchodne-podmienky/\n" +
        "Zmluva o spracúvaní osobných údajov: https://www.briremex.example/pravne/zmluva-o-spracuvani-osobnych-udajov/\n" +
        "Informácia o spracúvaní osobných údajov: https://www.briremex.example/pravne/ochrana-osobnych-udajov/";

    /// <summary>The address as stored: trimmed and lower-cased.</summary>
    public static string NormalizeEmail(string? raw)
    {
        var email = (raw ?? "").Trim().ToLowerInvariant();
        if (email.Length == 0 || email.Length > 254 || !System.Net.Mail.MailAddress.TryCreate(email, out _) ||
            !email.Contains('@'))
            throw ApiException.Validation(new() { ["email"] = ["Zadajte platnú e-mailovú adresu."] });
        return email;
    }

    /// <summary>
    /// True for a manager account of an organization that has neither a confirmed e-mail nor a password yet.
    /// </summary>
    public static bool NeedsAgreement(User user) =>
        user.EmailConfirmedAt is null && user.Role == UserRole.AccountingManager && user.OrganizationId is not null &&
        user.PasswordHash.Length == 0;

    /// <summary>
    /// Issues a new token; stores only the hash. Registration tokens carry a versioned prefix.
    /// </summary>
    public static (string Raw, LoginToken Entity) CreateToken(User user, LoginTokenPurpose purpose)
    {
        var raw = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        if (purpose == LoginTokenPurpose.Registration) raw = $"{RegistrationPrefix}1.0.{raw}";
        return (raw, new LoginToken
        {
            UserId = user.Id,
            TokenHash = Hash(raw),
            Purpose = purpose,
            ExpiresAt = DateTime.UtcNow + (purpose == LoginTokenPurpose.Login ? LoginLinkLifetime : RegisterLinkLifetime),
        });
    }

    public static string Hash(string raw) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(raw)));

    /// <summary>
    /// A fresh organization and its manager, ready to be attached to the record that triggered them. Without
    /// a given name, the name is derived from the email prefix so the account never lacks one.
    /// </summary>
    public static (Organization Org, User User) NewAccount(string email, string? name)
    {
        var display = string.IsNullOrWhiteSpace(name) ? NameFromEmail(email) : name.Trim();
        var org = new Organization { Name = display + " – účtovníctvo" };
        var user = new User
        {
            Email = email,
            Name = display,
            Role = UserRole.AccountingManager,
            OrganizationId = org.Id,
            PasswordHash = "",
        };
        return (org, user);
    }

    public static string NameFromEmail(string email)
    {
        var head = email.Split('@')[0].Replace('.', ' ').Replace('_', ' ').Replace('-', ' ');
        return string.IsNullOrWhiteSpace(head) ? email : char.ToUpperInvariant(head[0]) + head[1..];
    }

    public static string LinkFor(HttpRequest request, string rawToken)
    {
        var scheme = request.Scheme;
        var host = request.Host;
        // Mailed links go to the configured canonical host, never to the Host header a request brought.
        if (request.HttpContext.RequestServices.GetService<Infrastructure.Hosting.HostingOptions>()?.CanonicalHost?.Trim() is { Length: > 0 } canonical)
            (scheme, host) = ("https", new HostString(canonical));
        return $"{scheme}://{host}{request.PathBase}/confirm?token={Uri.EscapeDataString(rawToken)}";
    }

    /// <summary>
    /// Sends the link/invitation and reports whether mail is configured. Error text is identical whether
    /// or not the address belongs to an account (no account enumeration).
    /// </summary>
    public static async Task<bool> SendLinkAsync(IMailSender mail, MailOptions options, string email,
        LoginTokenPurpose purpose, string link, ILogger log, CancellationToken ct)
    {
        if (!options.IsConfigured) return false;

        var (subject, body) = purpose switch
        {
            LoginTokenPurpose.Invite =>
                ("Pozvánka do briremex.si",
                 "Dobrý deň,\n\nkolega vám vytvoril prístup do účtovníctva v briremex.si. Prihlásite sa kliknutím " +
                 "na odkaz (platí 24 hodín); heslo si môžete nastaviť neskôr v Nastaveniach:\n\n" + link +
                 "\n\n" + LegalUrls + "\n\nbriremex.si – podvojné účtovníctvo v prehliadači"),
            LoginTokenPurpose.Login =>
                ("Prihlásenie do briremex.si",
                 "Dobrý deň,\n\ndo briremex.si sa prihlásite kliknutím na odkaz (platí 30 minút):\n\n" + link +
                 "\n\nAk ste o prihlásenie nežiadali, tento e-mail ignorujte.\n\nbriremex.si – podvojné účtovníctvo v prehliadači"),
            // Registration and its re-issues share this message.
            _ =>
                ("Potvrďte svoj e-mail – briremex.si",
                 "Dobrý deň,\n\nďakujeme za registráciu v briremex.si. Prejdite na stránku na potvrdenie " +
                 "registrácie (odkaz platí 24 hodín):\n\n" + link + "\n\n" + LegalUrls +
                 "\n\nAk ste sa neregistrovali, tento e-mail ignorujte.\n\nbriremex.si – podvojné účtovníctvo v prehliadači"),
        };

        try
        {
            await mail.SendAsync(new MailMessageData([email], [], subject, body, null,
                Category: purpose switch
                {
                    LoginTokenPurpose.Invite => "pozvanka",
                    LoginTokenPurpose.Login => "prihlasenie",
                    _ => "registracia",
                }), ct);
            return true;
        }
        catch (Exception ex)
        {
            // Only the domain goes to the log, so logs do not collect addresses.
            log.LogError(ex, "Sending the {Purpose} link to an address at {EmailDomain} failed",
                purpose, LogMask.EmailDomain(email));
            throw new ApiException(StatusCodes.Status502BadGateway, "E-mail sa nepodarilo odoslať",
                "Skúste to o chvíľu znova; ak problém pretrváva, napíšte na kontakt@briremex.example.");
        }
    }

    /// <summary>
    /// How long a registration or invitation link stays valid; login links use <see cref="LoginLinkLifetime"/>.
    /// </summary>
    public static readonly TimeSpan RegisterLinkLifetime = TimeSpan.FromHours(24);
    public static readonly TimeSpan LoginLinkLifetime = TimeSpan.FromMinutes(30);
}
