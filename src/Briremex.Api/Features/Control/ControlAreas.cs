/*
 * Defines the six control area labels and derives each area's sort position from its place in All.
 */
namespace Briremex.Api.Features.Control;

public static class ControlAreas
{
    public const string Eud = "EUD";
    public const string Invoicing = "Fakturácia";
    public const string Stock = "Sklad";
    public const string Assets = "Majetok";
    public const string Registers = "Číselníky";
    public const string Vat = "DPH";

    public static readonly string[] All =
    [
        Eud,
        Invoicing,
        Stock,
        Assets,
        Registers,
        Vat
    ];

    public static int Order(string area)
    {
        var index = Array.IndexOf(All, area);
        // IndexOf returns -1 for an area not in All, and the clamp turns that into 0, so unknown
        // areas sort with Eud.
        return Math.Max(0, index);
    }
}
