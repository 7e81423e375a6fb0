using System.Globalization;

namespace Briremex.Api.Infrastructure;

/// <summary>Shared money math & formatting: rounding to cents and the Slovak number format.</summary>
public static class Money
{
    /// <summary>Half-away-from-zero rounding to cents.</summary>
    public static decimal R2(decimal v) => Math.Round(v, 2, MidpointRounding.AwayFromZero);

    /// <summary>"12 345,67" — Slovak thousands separator and decimal comma.</summary>
    public static string Format(decimal v) => v.ToString("N2", CultureInfo.GetCultureInfo("sk-SK"));

    /// <summary>Convert a foreign-currency amount into EUR at the given rate (EUR = amount ÷
    /// rate). EUR — or a non-positive rate — passes through unchanged.</summary>
    public static decimal ToEur(decimal amount, string currency, decimal rate) =>
        currency == "EUR" || rate <= 0m ? amount : R2(amount / rate);
}
