using System.Net.Mail;

namespace Briremex.Api.Infrastructure;

public static class MailAddresses
{
    /// <summary>First valid address in a field that may hold several, or null when there is none.</summary>
    public static string? FirstValid(string? raw)
    {
        foreach (var token in (raw ?? "").Split([';', ',', ' ', '\n', '\r', '\t'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // MailAddress.TryCreate also accepts plenty of things that are not a bare address,
            // so the round trip is the check that counts.
            if (MailAddress.TryCreate(token, out var a) && a.Address == token) return token;
        }
        return null;
    }

    /// <summary>
    ///   Sender display name for a customer mail: the company, with this platform named as the route.
    ///   Null when there is no usable name.
    /// </summary>
    public static string? CompanySenderName(string? companyName, string? platformName)
    {
        // Control characters, quotes, angle brackets and line or paragraph separators become
        // spaces, then space runs collapse: "Acme\n<x>" gives "Acme x".
        var cleaned = new string((companyName ?? "").Select(c => char.IsControl(c) || c is '"' or '<' or '>' or '\u2028' or '\u2029' ? ' ' : c).ToArray())
            .Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var name = string.Join(' ', cleaned);
        if (name.Length == 0) return null;

        // Long company names are cut to 60 characters.
        if (name.Length > 60) name = name[..60].TrimEnd() + "…";

        // A blank platform name falls back to the fixed route text.
        var through = string.IsNullOrWhiteSpace(platformName) ? "briremex.si" : platformName.Trim();
        return $"{name} cez {through}";
    }

    /// <summary>
    ///   Parse a mail to-field that may hold several addresses separated by commas, semicolons or line breaks.
    ///
    ///   Each token is checked on its own; <paramref name="required"/> demands at least one.
    /// </summary>
    public static List<string> Parse(string? raw, string field, bool required)
    {
        var parts = (raw ?? "").Split([';', ',', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        if (required && parts.Count == 0)
            throw ApiException.Validation(new() { [field] = ["Zadajte e-mailovú adresu príjemcu."] });
        // One invalid token rejects the whole field; the message names that token.
        foreach (var address in parts)
            if (!MailAddress.TryCreate(address, out _)) throw ApiException.Validation(new() { [field] = [$"Neplatná e-mailová adresa: {address}"] });
        return parts;
    }
}
