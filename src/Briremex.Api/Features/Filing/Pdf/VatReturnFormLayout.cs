/*
 * Holds fixed tables describing the printed VAT return: three ordered lists of sections (page two,
 * page three and the supplementary block), each section an ordered list of labelled rows. A row
 * carries at most two official codes, one for the base column and one for the tax column. AllCodes
 * walks page two, then page three, then the supplementary block, section by section and row by
 * row, and emits each row's base code before its tax code, dropping any that are null. The tables
 * are static readonly and built once, so every caller shares the same instances.
 */
namespace Briremex.Api.Features.Filing.Pdf;

/// <summary>
/// Structural layout of the Slovak form DPH (VAT return) — the order and numbering of its lines.
/// Each business row carries the BASE code in the left column and the TAX code in the right column.
/// </summary>
public static class VatReturnFormLayout
{
    /// <summary>
    /// Label shared by the first row of every three-row rate group. Examples are the rows coded
    /// 01/02 and 05/06, and on page three the tax-only rows 18, 20, 22 and 23a.
    /// </summary>
    private const string Reduced2 = "znížená sadzba dane podľa § 27 ods. 2 zákona";
    /// <summary>
    /// Label for the middle row of each rate group, whose codes mostly carry an "a" suffix, such as
    /// 01a/02a or 18a. The exceptions are 09a/10a, 11a/12a and 11d/12d, and on page three 23b.
    /// </summary>
    private const string Reduced3 = "znížená sadzba dane podľa § 27 ods. 3 zákona";
    /// <summary>
    /// Label for the last row of each rate group, for example 03/04, 07/08 or the tax-only 19, 21,
    /// 23 and 23c.
    /// </summary>
    private const string Standard = "základná sadzba dane";

    /// <summary>Every official code (base and tax) used across all sections of the form.</summary>
    public static IEnumerable<string> AllCodes() => Page2.Concat(Page3).Concat(Supplementary)
        .SelectMany(s => s.Rows).SelectMany(r => new[] { r.BaseCode, r.TaxCode })
        .Where(c => c is not null)!;

    /// <summary>
    /// A null code leaves that column empty and is skipped by AllCodes. Row(Reduced2, "01", "02")
    /// yields "01" then "02", while Row("", null, "16") yields only "16", and the rows coded 13 to
    /// 15 yield only their base code. Single-row sections use an empty Label because the section
    /// title already names the line. Bold marks totals such as 17, 32, 33 and 35, and SubRow marks
    /// "z toho" breakdown rows; both default to false.
    /// </summary>
    public sealed record Row(string Label, string? BaseCode, string? TaxCode, bool Bold = false, bool SubRow = false);
    /// <summary>
    /// Rows are kept in the order they appear on the form, so their list order is also the order
    /// AllCodes produces. A section may hold a single row or several, for example the three rate
    /// rows under one heading.
    /// </summary>
    public sealed record Section(string Title, IReadOnlyList<Row> Rows);

    // ---------------- Strana 2 ----------------
    public static readonly IReadOnlyList<Section> Page2 =
    [
        new("Dodanie tovaru a služby podľa § 8 a 9 zákona a daň podľa § 81 zákona", [
            new Row(Reduced2, "01", "02"),
            new Row(Reduced3, "01a", "02a"),
            new Row(Standard, "03", "04"),
        ]),
        new("Nadobudnutie tovaru v tuzemsku podľa § 11 a 11a zákona", [
            new Row(Reduced2, "05", "06"),
            new Row(Reduced3, "05a", "06a"),
            new Row(Standard, "07", "08"),
        ]),
        new("Tovar a služba, pri ktorých príjemca platí daň podľa § 69 ods. 2, 3 a 9 až 12 zákona", [
            new Row(Reduced2, "09", "10"),
            new Row(Reduced3, "09a", "10a"),
            new Row(Standard, "09b", "10b"),
        ]),
        new("Tovar, pri ktorom druhý odberateľ platí daň podľa § 69 ods. 7 zákona", [
            new Row(Reduced2, "11", "12"),
            new Row(Reduced3, "11a", "12a"),
            new Row(Standard, "11b", "12b"),
        ]),
        new("Dovoz tovaru do tuzemska, pri ktorom sa uhrádza daň podľa § 84a ods. 3 zákona", [
            new Row(Reduced2, "11c", "12c"),
            new Row(Reduced3, "11d", "12d"),
            new Row(Standard, "11e", "12e"),
        ]),
        new("Dodanie tovaru a služby, nadobudnutie tovaru a dovoz tovaru do tuzemska, pri ktorom sa uhrádza daň podľa § 84a ods. 3 zákona, s oslobodením od dane", [
            new Row("spolu", "13", null, SubRow: false),
            new Row("z toho: podľa § 43 ods. 1 a 4 zákona", "14", null, SubRow: true),
            new Row("z toho: podľa § 46, 47 a § 48 ods. 8 zákona", "15", null, SubRow: true),
        ]),
        new("Daň podľa § 48ca ods. 2, § 48d ods. 15 a § 48e ods. 3, 6 a 8 zákona",
            [new Row("", null, "16")]),
        new("Daň celkom", [new Row("", null, "17", Bold: true)]),
    ];

    // ---------------- Strana 3 ----------------
    public static readonly IReadOnlyList<Section> Page3 =
    [
        new("Odpočítanie dane celkom podľa § 49 až 52 a § 54 až 54d zákona", [
            new Row(Reduced2, null, "18"),
            new Row(Reduced3, null, "18a"),
            new Row(Standard, null, "19"),
        ]),
        new("z toho: podľa § 51 ods. 1 písm. a) zákona", [
            new Row(Reduced2, null, "20", SubRow: true),
            new Row(Reduced3, null, "20a", SubRow: true),
            new Row(Standard, null, "21", SubRow: true),
        ]),
        new("z toho: podľa § 51 ods. 1 písm. d) zákona – daň zaplatená colnému orgánu v tuzemsku pri dovoze tovaru", [
            new Row(Reduced2, null, "22", SubRow: true),
            new Row(Reduced3, null, "22a", SubRow: true),
            new Row(Standard, null, "23", SubRow: true),
        ]),
        new("z toho: podľa § 51 ods. 1 písm. d) zákona – daň uplatnená platiteľom dane podľa § 84a ods. 3 zákona pri dovoze tovaru do tuzemska", [
            new Row(Reduced2, null, "23a", SubRow: true),
            new Row(Reduced3, null, "23b", SubRow: true),
            new Row(Standard, null, "23c", SubRow: true),
        ]),
        new("Rozdiel v základe dane a v dani podľa § 25 ods. 1 až 3, § 65 ods. 10 a 11 zákona (+/−)",
            [new Row("", "24", "25")]),
        new("Rozdiel v základe dane a v dani podľa § 25a zákona (+/−)", [new Row("", "26", "27")]),
        new("Oprava odpočítanej dane podľa § 53 a 53a zákona (+/−)", [new Row("", null, "28")]),
        new("Oprava odpočítanej dane podľa § 53b zákona (+/−)", [new Row("", null, "29")]),
        new("Odpočítanie dane pri registrácii platiteľa dane podľa § 55 zákona", [new Row("", null, "30")]),
        new("Vrátenie dane cestujúcim pri vývoze tovaru podľa § 60 zákona", [new Row("", null, "31")]),
        new("Vlastná daňová povinnosť", [new Row("", null, "32", Bold: true)]),
        new("Nadmerný odpočet", [new Row("", null, "33", Bold: true)]),
        new("Nadmerný odpočet odpočítaný od vlastnej daňovej povinnosti podľa § 79 zákona",
            [new Row("", null, "34")]),
        new("Vlastná daňová povinnosť na úhradu", [new Row("", null, "35", Bold: true)]),
    ];

    // ---------------- Dodatočné priznanie ----------------
    public static readonly IReadOnlyList<Section> Supplementary =
    [
        new("Údaje dodatočného daňového priznania", [
            new Row("Rozdiel oproti poslednej známej vlastnej daňovej povinnosti alebo nadmernému odpočtu (+/−)", null, "36"),
            new Row("Daň na úhradu (+/−)", null, "37"),
        ]),
    ];
}
