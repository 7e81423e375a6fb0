/*
 * Reads fields of a fakturuj.si JSON element leniently. Prop is the shared gate: a missing, null
 * or undefined field, or an element that is not an object, becomes null. The typed readers below
 * switch on Prop's result and accept numbers and dates also when they arrive as text, so an odd
 * payload gives null or false instead of an exception.
 */
using System.Globalization;
using System.Text.Json;

namespace Briremex.Api.Features.Integrations.Fakturuj;

/// <summary>Čítanie polí JSON z fakturuj.si: chýbajúce alebo null pole je null, čísla a dátumy aj ako text.</summary>
public static class Fk
{
    public static JsonElement? Prop(this JsonElement e, string name) =>
        e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var v)
            && v.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined)
            ? v
            : null;

    public static string? Str(this JsonElement e, string name) => Prop(e, name) switch
    {
        { ValueKind: JsonValueKind.String } v => v.GetString(),
        { ValueKind: JsonValueKind.Number } v => v.GetRawText(),
        { ValueKind: JsonValueKind.True } => "true",
        { ValueKind: JsonValueKind.False } => "false",
        _ => null,
    };

    /// <summary>
    /// A string such as " 12,50 " is trimmed and its comma turned into a point, giving 12.50;
    /// unparsable text or any other JSON kind yields null.
    /// </summary>
    public static decimal? Dec(this JsonElement e, string name) => Prop(e, name) switch
    {
        { ValueKind: JsonValueKind.Number } v when v.TryGetDecimal(out var d) => d,
        { ValueKind: JsonValueKind.String } v when decimal.TryParse(v.GetString()?.Trim().Replace(',', '.'),
            NumberStyles.Number, CultureInfo.InvariantCulture, out var d) => d,
        _ => null,
    };

    /// <summary>
    /// Only JSON true, the exact strings "true" or "1", or a nonzero integer count as true; "True",
    /// 1.5 or a missing field all give false.
    /// </summary>
    public static bool Bool(this JsonElement e, string name) => Prop(e, name) switch
    {
        { ValueKind: JsonValueKind.True } => true,
        { ValueKind: JsonValueKind.String } v => v.GetString() is "true" or "1",
        { ValueKind: JsonValueKind.Number } v => v.TryGetInt32(out var i) && i != 0,
        _ => false,
    };

    /// <summary>Dátum: <c>yyyy-MM-dd</c>, alebo časová pečiatka prevedená na deň v Bratislave.</summary>
    public static DateOnly? Day(this JsonElement e, string name)
    {
        var s = Str(e, name)?.Trim();
        if (string.IsNullOrEmpty(s)) return null;
        if (DateOnly.TryParseExact(s, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)) return day;
        // A timestamp without an offset is taken as UTC, then converted to the zone from
        // Bank.EcbRateJob.Zone(), and only its calendar day is kept.
        if (DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at))
            return DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(at, Bank.EcbRateJob.Zone()).DateTime);
        return null;
    }

    public static List<JsonElement> Arr(this JsonElement e, string name) =>
        Prop(e, name) is { ValueKind: JsonValueKind.Array } a ? a.EnumerateArray().ToList() : [];
}
