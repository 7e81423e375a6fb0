namespace Briremex.Api.Features;

/// <summary>Právne formy firmy, ktoré aplikácia pozná (pole <c>LegalForm</c> firmy).</summary>
public static class LegalForms
{
    public const string Business = "Podnikateľský subjekt";
    public const string Person = "Fyzická osoba – podnikateľ";
    public const string NonProfit = "Nezisková organizácia";

    /// <summary>
    /// All three forms in declaration order, as a read-only list.
    /// </summary>
    public static readonly IReadOnlyList<string> All = [Business, Person, NonProfit];
}
