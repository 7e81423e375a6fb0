namespace Briremex.Api.Infrastructure;

/// <summary>
/// Identifier shape for error logs (GDPR): the log holder needs to correlate failures by domain
/// and account, not read customer mailboxes or payment identifiers.
/// </summary>
public static class LogMask
{
    public static string EmailDomain(string? email)
    {
        var i = email?.LastIndexOf('@') ?? -1;
        return i < 0 ? "-" : "@" + email![(i + 1)..].Trim().ToLowerInvariant();
    }

    public static string EmailDomains(IEnumerable<string> emails) =>
        string.Join(", ", emails.Select(EmailDomain).Distinct());

    public static string Iban(string? iban)
    {
        var s = new string((iban ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
        // Only letters and digits count. "AB12 3456 7890" gives "AB12…7890". Under 8 characters,
        // nothing is shown.
        return s.Length < 8 ? "-" : s[..4] + "…" + s[^4..];
    }
}
