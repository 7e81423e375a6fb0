using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features;

/// <summary>Vzhľadové a prevádzkové predvoľby konkrétneho používateľa (Vzhľad a správanie).</summary>
public record UserPreferencesDto(
    string? Theme = null,
    string? Density = null,
    bool? Colorize = null,
    int? AutoLogoutMinutes = null,
    DashboardPreferencesDto? Dashboard = null);

/// <summary>Prvky pracovnej plochy daného používateľa. Zoznamy sa neopakujú – každý prvok je v nich najviac raz.</summary>
public record DashboardPreferencesDto(
    List<string>? HiddenTabs = null,
    string StartTab = "last",
    bool ShowChart = true,
    bool ShowRecent = true,
    bool ShowCalendar = true,
    int RefreshMinutes = 0);

/// <summary>Predvoľby používateľa – ich uložený tvar, čítanie tela požiadavky a overenie menených prvkov.</summary>
public static class UserPreferences
{
    /// <summary>Maximálna veľkosť predvolieb v tele požiadavky aj v uloženom tvare – väčšie sa odmietnu.</summary>
    public const int MaxJsonLength = 4000;

    /// <summary>Maximálna dĺžka jedného mena v predvoľbách v znakoch.</summary>
    public const int MaxNameLength = 100;

    /// <summary>Najdlhší interval obnovenia pracovnej plochy v minútach.</summary>
    public const int MaxRefreshMinutes = 1440;

    /// <summary>Vzhľady, ktoré je možné vybrať.</summary>
    public static readonly string[] Themes = ["system", "light", "dark"];

    /// <summary>Hustoty zoznamov, ktoré je možné vybrať.</summary>
    public static readonly string[] Densities = ["normal", "compact"];

    /// <summary>Minúty automatického odhlásenia, ktoré je možné vybrať.</summary>
    public static readonly int[] AutoLogoutMinutes = [0, 15, 30, 60, 120];

    /// <summary>Pomenované interné karty pracovnej plochy, ktoré je možné skryť alebo nastaviť ako úvodnú.</summary>
    public static readonly string[] DashboardTabs = ["saldo", "money", "result", "vat"];

    /// <summary>Hodnota úvodnej karty, ktorá otvorí tú, ktorá bola používateľom otvorená naposledy.</summary>
    public const string LastTab = "last";

    /// <summary>
    /// Web defaults make property names camelCase and matched case-insensitively on read. Null
    /// members are omitted when writing, so unset preferences stay absent from the stored form and
    /// read back as null.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    /// <summary>Predvoľby z ich uloženého tvaru – nevyplnené prvky sú predvolenými hodnotami; neplatný obsah sa berie ako nevyplnený.</summary>
    public static UserPreferencesDto Parse(string? json)
    {
        // An empty or whitespace value gives the defaults. So does the JSON literal null, because
        // Deserialize returns null for it.
        if (string.IsNullOrWhiteSpace(json)) return new();
        try { return JsonSerializer.Deserialize<UserPreferencesDto>(json, Json) ?? new(); }
        catch (JsonException) { return new(); }
    }

    /// <summary>Predvoľby v ich uloženom tvare.</summary>
    public static string Serialize(UserPreferencesDto preferences) => JsonSerializer.Serialize(preferences, Json);

    /// <summary>Telo požiadavky s predvoľbami ako JSON – najviac <see cref="MaxJsonLength"/> bajtov, nesmie byť prázdne.</summary>
    public static async Task<JsonElement> ReadBodyAsync(HttpRequest http, CancellationToken ct)
    {
        // ContentLength is null when the length is not declared, and then this check passes. In
        // that case the read loop alone enforces the limit.
        if (http.ContentLength > MaxJsonLength) throw TooLarge();
        var buffer = new byte[MaxJsonLength + 1];  // o jeden viac – ak sa prečíta viac, telo je väčšie než prijateľné
        var read = 0;
        // The loop stops at MaxJsonLength + 1 bytes or at end of stream, so an oversized body is
        // never read in full.
        while (read < buffer.Length)
        {
            var n = await http.Body.ReadAsync(buffer.AsMemory(read), ct);
            if (n == 0) break;
            read += n;
        }
        if (read > MaxJsonLength) throw TooLarge();
        if (read == 0) throw ApiException.BadRequest("Chýba telo požiadavky s predvoľbami.");
        try
        {
            // The document is disposed when this block ends. The root element must be cloned to
            // remain usable after that.
            using var document = JsonDocument.Parse(buffer.AsMemory(0, read));
            return document.RootElement.Clone();
        }
        catch (JsonException) { throw ApiException.BadRequest("Telo požiadavky nie je platný JSON."); }
    }

    private static ApiException TooLarge() => ApiException.Validation(new Dictionary<string, string[]>
        { ["preferences"] = [$"Predvoľby môžu mať najviac {MaxJsonLength} bajtov."] });

    /// <summary>Uložené predvoľby doplnené o prvky z tela požiadavky – nevyplnené prvky ostanú pôvodné, neplatné sa nahlásia
    /// všetky naraz. Pracovná plocha sa zostaví len z tela; jej nevyplnené prvky majú predvolené hodnoty.</summary>
    public static UserPreferencesDto Merge(UserPreferencesDto stored, JsonElement body)
    {
        if (body.ValueKind != JsonValueKind.Object) throw ApiException.BadRequest("Telo požiadavky musí byť objekt JSON s predvoľbami.");
        var errors = new Dictionary<string, string[]>();
        // The records are immutable, and each `with` makes a new instance, so `stored` is never
        // modified.
        var p = stored;

        foreach (var field in body.EnumerateObject())
        {
            var v = field.Value;
            // A null value leaves the field unchanged. A field cannot be reset to null through
            // this method.
            if (v.ValueKind == JsonValueKind.Null) continue;
            // Field names match case-insensitively, and unknown names are ignored without an
            // error.
            switch (field.Name.ToLowerInvariant())
            {
                // When the guard fails, control falls to the next case with the same label, which
                // records the error.
                case "theme" when OneOf(v, Themes) is { } theme: p = p with { Theme = theme }; break;
                case "theme": errors["theme"] = [$"Vzhľad musí byť jedna z hodnôt: {string.Join(", ", Themes)}."]; break;
                case "density" when OneOf(v, Densities) is { } density: p = p with { Density = density }; break;
                case "density": errors["density"] = [$"Hustota zoznamov musí byť jedna z hodnôt: {string.Join(", ", Densities)}."]; break;
                case "colorize" when Bool(v) is { } colorize: p = p with { Colorize = colorize }; break;
                case "colorize": errors["colorize"] = ["Farebné odlíšenie musí byť true alebo false."]; break;
                case "autologoutminutes" when Int(v) is { } minutes && AutoLogoutMinutes.Contains(minutes):
                    p = p with { AutoLogoutMinutes = minutes }; break;
                case "autologoutminutes": errors["autoLogoutMinutes"] =
                    [$"Automatické odhlásenie musí byť jedna z hodnôt: {string.Join(", ", AutoLogoutMinutes)} (minúty)."]; break;
                // There is no fallback case for an invalid dashboard, because Dashboard has
                // already recorded its own errors.
                case "dashboard" when Dashboard(v, errors) is { } dashboard: p = p with { Dashboard = dashboard }; break;
            }
        }

        // Every error is collected before this throw, and nothing is saved if any field is
        // invalid.
        if (errors.Count > 0) throw ApiException.Validation(errors);
        // Checked after merging, so the stored form never exceeds MaxJsonLength characters.
        if (Serialize(p).Length > MaxJsonLength) throw TooLarge();
        return p;
    }

    /// <summary>Prvky pracovnej plochy z tela – objekt; nevyplnené prvky majú predvolené hodnoty. Pri neplatných prvkoch sa
    /// chyby nahlásia a vráti sa null. V skrytých záložkách smú byť len tie, ktoré sa skrývať dajú.</summary>
    private static DashboardPreferencesDto? Dashboard(JsonElement v, Dictionary<string, string[]> errors)
    {
        if (v.ValueKind != JsonValueKind.Object) { errors["dashboard"] = ["Pracovná plocha musí byť objekt."]; return null; }
        // Counting from here tells whether this dashboard added errors, even when earlier fields
        // already failed.
        var before = errors.Count;
        // The dashboard replaces the stored one as a whole. An omitted hiddenTabs gives an empty
        // list, not null.
        var p = new DashboardPreferencesDto(HiddenTabs: []);
        foreach (var field in v.EnumerateObject())
        {
            var e = field.Value;
            if (e.ValueKind == JsonValueKind.Null) continue;
            switch (field.Name.ToLowerInvariant())
            {
                case "hiddentabs":
                    // An entry that is not an allowed tab becomes null and fails the whole list.
                    List<string>? hidden = e.ValueKind == JsonValueKind.Array
                        ? [.. e.EnumerateArray().Select(e => OneOf(e, DashboardTabs))] : null;
                    if (hidden is null || hidden.Contains(null))
                        errors["dashboard.hiddenTabs"] = [$"Skryté záložky musia byť zoznam hodnôt: {string.Join(", ", DashboardTabs)}."];
                    else p = p with { HiddenTabs = [.. DashboardTabs.Where(hidden.Contains)] };
                    break;
                case "starttab" when OneOf(e, [.. DashboardTabs, LastTab]) is { } tab: p = p with { StartTab = tab }; break;
                case "starttab": errors["dashboard.startTab"] = [$"Záložka po otvorení musí byť jedna z hodnôt: {string.Join(", ", DashboardTabs)}, {LastTab}."]; break;
                case "showchart" when Bool(e) is { } b: p = p with { ShowChart = b }; break;
                case "showchart": errors["dashboard.showChart"] = ["Hodnota musí byť true alebo false."]; break;
                case "showrecent" when Bool(e) is { } b: p = p with { ShowRecent = b }; break;
                case "showrecent": errors["dashboard.showRecent"] = ["Hodnota musí byť true alebo false."]; break;
                case "showcalendar" when Bool(e) is { } b: p = p with { ShowCalendar = b }; break;
                case "showcalendar": errors["dashboard.showCalendar"] = ["Hodnota musí byť true alebo false."]; break;
                case "refreshminutes" when Int(e) is { } m and >= 0 and <= MaxRefreshMinutes: p = p with { RefreshMinutes = m }; break;
                case "refreshminutes": errors["dashboard.refreshMinutes"] = [$"Interval obnovenia musí byť celé číslo 0 až {MaxRefreshMinutes} (minúty)."]; break;
            }
        }
        // Returns null if any error was added here, so Merge leaves the dashboard unchanged.
        return errors.Count == before ? p : null;
    }

    /// <summary>
    /// Values are compared ordinally and case-sensitively, e.g. "Dark" is rejected, unlike field
    /// names.
    /// </summary>
    private static string? OneOf(JsonElement v, string[] allowed) =>
        v.ValueKind == JsonValueKind.String && v.GetString() is { } s && allowed.Contains(s, StringComparer.Ordinal) ? s : null;

    private static bool? Bool(JsonElement v) => v.ValueKind switch { JsonValueKind.True => true, JsonValueKind.False => false, _ => null };

    /// <summary>
    /// A fractional number or one outside the int range gives null.
    /// </summary>
    private static int? Int(JsonElement v) => v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out var i) ? i : null;
}
