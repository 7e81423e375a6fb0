namespace Briremex.Api.Features;

/// <summary>Dnešný dátum ako <see cref="DateOnly"/> (miestny čas servera).</summary>
public static class Dates
{
    /// <summary>
    /// Uses the server's local date, so the day changes at local midnight and not in UTC.
    /// </summary>
    public static DateOnly Today() => DateOnly.FromDateTime(DateTime.Today);
}
