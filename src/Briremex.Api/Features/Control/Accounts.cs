namespace Briremex.Api.Features.Control;

/// <summary>
/// Syntetické účty, na ktorých kontrola účtov hľadá sumu dokladu a DPH. Účty firmy majú analytiku
/// (311.000, 343.100), preto sa porovnávajú podľa syntetického účtu – <see cref="Synthetic"/>.
/// </summary>
public static class Accounts
{
    /// <summary>Pokladnica – suma pokladničného dokladu.</summary>
    public const string ReceivableBank = "211";

    /// <summary>Pohľadávky z obchodného styku.</summary>
    public const string ReceivableTrade = "311";

    /// <summary>Záväzky z obchodného styku.</summary>
    public const string PayableTrade = "321";

    /// <summary>Daň z pridanej hodnoty.</summary>
    public const string VatPayable = "343";

    /// <summary>Syntetický účet – prvé tri číslice čísla účtu (311.000 → 311).</summary>
    public static string Synthetic(string? number) =>
        number is { Length: > 3 } ? number[..3] : number ?? "";
}
