/*
 * Turns computed financial statements in whole euros into the XML filing and checks it against the
 * tax authority schema. ToXml writes a header from company data, the period and the previous
 * period, then a balance sheet from asset and liability rows and a profit and loss statement from
 * income rows. Set "POD" selects POD element names and column layouts, and any other set uses the
 * Muj ones. Validated calls ToXml, validates the result against the schema for the set and either
 * throws with the schema errors or returns the XML with its file name.
 */
using System.Globalization;
using System.Xml.Linq;
using Briremex.Api.Features.Filing;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Reports.FinancialStatements;

/// <summary>
/// Serializácia vypočítaných výkazov účtovnej závierky do XML (výkazy v celých eurách).
/// </summary>
public static class FinancialStatementsXml
{
    /// <summary>
    /// Has no extension; Validated appends ".xml".
    /// </summary>
    public static string FileName(FinancialStatements fs) => $"{fs.FormCode}_{fs.Company.Ico}_{fs.Year}";

    public static string ToXml(FinancialStatements fs, DateOnly today)
    {
        // Prázdna bunka namiesto nuly, inak celé číslo v invariantnej kultúre.
        static string N(decimal value) => value == 0 ? "" : value.ToString("0", CultureInfo.InvariantCulture);
        static string B(bool flag) => flag ? "1" : "0";

        // Values are written with the format "0", which would round fractions, so only statements
        // built with whole-euro rounding are accepted.
        if (fs.Rounding != FinancialStatementsBuilder.RoundingWhole) throw new InvalidOperationException("XML závierky sa zostavuje z výkazov v celých eurách.");
        var pod = fs.Set == "POD";
        var c = fs.Company;
        var (street, number) = FilingXmlVatReturn.SplitStreet(c.Street);
        // The digits of SK NACE are split into three header fields.
        var nace = NaceParts(c.SkNace);

        // typUzavierky: riadna (+ pri POD mala/velka z veľkostnej kategórie).
        var typUz = new XElement("typUzavierky",
            new XElement("riadna", "1"), new XElement("mimoriadna", "0"), new XElement("priebezna", "0"));
        // Mala is 1 for every unit type other than "Large", so exactly one of mala and velka is 1.
        if (pod) typUz.Add(
            new XElement("mala", B(c.UnitType != "Large")),
            new XElement("velka", B(c.UnitType == "Large")));

        var hlavicka = new XElement("hlavicka",
            new XElement("datumK", new XElement("den", fs.To.Day), new XElement("mesiac", fs.To.Month), new XElement("rok", fs.To.Year)),
            new XElement("dic", c.Dic ?? ""),
            new XElement("ico", c.Ico ?? ""),
            new XElement("skNace", new XElement("k1", nace.K1), new XElement("k2", nace.K2), new XElement("k3", nace.K3)),
            typUz,
            new XElement("obdobie",
                new XElement("od", new XElement("mesiac", fs.From.Month.ToString("00")), new XElement("rok", fs.From.Year.ToString())),
                new XElement("do", new XElement("mesiac", fs.To.Month.ToString("00")), new XElement("rok", fs.To.Year.ToString()))),
            new XElement("bPredObdobie",
                new XElement("od", new XElement("mesiac", fs.PreviousPeriodExists ? fs.PreviousFrom.Month.ToString() : ""), new XElement("rok", fs.PreviousPeriodExists ? fs.PreviousFrom.Year.ToString() : "")),
                new XElement("do", new XElement("mesiac", fs.PreviousPeriodExists ? fs.PreviousTo.Month.ToString() : ""), new XElement("rok", fs.PreviousPeriodExists ? fs.PreviousTo.Year.ToString() : ""))),
            new XElement("prilozeneSucasti",
                new XElement("suvaha", "1"), new XElement("vykazZiskovStrat", "1"), new XElement("poznamky", "1")),
            new XElement("uctJednotka",
                new XElement("obchMeno", SplitLines(c.Name, 2).Select(l => new XElement("riadok", l))),
                new XElement("sidlo",
                    new XElement("ulica", street), new XElement("cislo", number),
                    new XElement("psc", c.Zip ?? ""), new XElement("obec", c.City ?? ""),
                    new XElement("oznObchodReg", SplitLines((c.RegisterEntry ?? "").Replace("\r", ""), 2).Select(l => new XElement("riadok", l))),
                    new XElement("telefon", c.Phone ?? ""), new XElement("fax", ""), new XElement("email", c.Email ?? ""))),
            new XElement("datZostavenia", today.ToString("dd.MM.yyyy")),
            new XElement("datSchvalenia", ""));

        // Bunka položky: aktíva POD 4-stĺpcovo (s1 brutto, s2 korekcia, s3 súčasné, s4 minulé),
        // ostatné 2-stĺpcovo s1 (súčasné) a s2 (minulé), pri POD a 3-ciferných riadkoch s5 a s6.
        XElement Row(string prefix, FsRowValue row, bool assetsPod) =>
            new XElement(prefix + row.Number, assetsPod
                ? [new XElement("s1", N(row.Gross ?? 0)), new XElement("s2", N(row.Correction ?? 0)),
                   new XElement("s3", N(row.Current)), new XElement("s4", N(row.Previous))]
                : [new XElement(pod && prefix == "r" && row.Number.Length == 3 ? "s5" : "s1", N(row.Current)),
                   new XElement(pod && prefix == "r" && row.Number.Length == 3 ? "s6" : "s2", N(row.Previous))]);

        // Only POD assets use the four-column cell. For POD, a liability row numbered "101" with
        // Current 1500 and Previous 0 becomes r101 with s5 "1500" and an empty s6, while a
        // two-digit row keeps s1 and s2. A null Gross or Correction counts as zero and so gives an
        // empty cell.
        var suvaha = new XElement(pod ? "ucPod1Suvaha" : "ucMuj1Suvaha");
        foreach (var row in fs.Assets) suvaha.Add(Row("r", row, pod));
        // Liability rows follow asset rows inside the same balance sheet element.
        foreach (var row in fs.Liabilities) suvaha.Add(Row("r", row, false));

        var vzs = new XElement(pod ? "ucPod2VykazZS" : "ucMuj2VykazZS");
        foreach (var row in fs.Income) vzs.Add(Row("r", row, false));

        var doc = new XDocument(new XDeclaration("1.0", "UTF-8", null),
            new XElement("dokument", hlavicka, new XElement("telo", suvaha, vzs)));
        // XDocument.ToString leaves out the declaration, so it is put in front by hand.
        return doc.Declaration + Environment.NewLine + doc;
    }

    /// <summary>Vygeneruje XML a prekontroluje ho proti aktuálnej schéme Finančnej správy pred vrátením používateľovi.</summary>
    public static (string Xml, string FileName) Validated(FinancialStatements fs, DateOnly today)
    {
        var xml = ToXml(fs, today);
        var pod = fs.Set == "POD";
        // The schema is resolved from the template type and version that match the set.
        var v = XsdValidator.Validate(XsdCatalog.Resolve(pod ? UcPod.Template.XsdTyp : UcMuj.Template.XsdTyp,
            pod ? UcPod.Template.XsdVersion : UcMuj.Template.XsdVersion), xml);
        // Each schema error becomes a "line:column message" string under the "xsd" key of a 422
        // error.
        if (!v.Valid)
            throw new ApiException(422, "XML nezodpovedá XSD", "Vygenerovaná účtovná závierka neprešla schémou Finančnej správy – nahláste to, prosím, s identifikátorom požiadavky.",
                new() { ["xsd"] = v.Errors.Select(e => $"{e.Line}:{e.Column} {e.Message}").ToArray() });
        return (xml, FileName(fs) + ".xml");
    }

    /// <summary>
    /// Rozloží SK NACE na časti k1 (2 číslice), k2 (2 číslice) a k3 (1 číslica); k1 a k2 bez úvodných núl.
    /// </summary>
    public static (string K1, string K2, string K3) NaceParts(string? nace)
    {
        // Non-digits are removed and the result is padded to five digits. "62.01.0" gives "62010",
        // which splits into k1 "62", k2 "1" and k3 "0". "01.11" gives "01110", which becomes "1",
        // "11" and "0". Null gives "0", "0" and "0", and digits past the fifth are ignored.
        var digits = new string((nace ?? "").Where(char.IsDigit).ToArray()).PadRight(5, '0');
        return (digits[..2].TrimStart('0') is { Length: > 0 } k1 ? k1 : "0",
            digits[2..4].TrimStart('0') is { Length: > 0 } k2 ? k2 : "0",
            digits[4..5]);
    }

    /// <summary>Lomí text na riadky (prázdne sa vynechajú). Jediný dlhý riadok sa rozdelí pri poslednej medzere do 50. znaku.</summary>
    static string[] SplitLines(string text, int count)
    {
        // Lines are split on line feeds and trimmed, and empty lines are dropped.
        var parts = text.Split('\n', StringSplitOptions.TrimEntries).Where(p => p.Length > 0).ToList();
        if (parts.Count == 1 && parts[0].Length > 50)
        {
            // The search runs backward from index 50. For a 70-character name with its last such
            // space at index 45, this gives a 45-character line and a 24-character line. With no
            // space, or only a leading space, the text stays one line.
            var cut = parts[0].LastIndexOf(' ', 50);
            if (cut > 0) parts = [parts[0][..cut], parts[0][(cut + 1)..]];
        }
        // The result always has exactly count entries: missing lines become empty strings and
        // extra lines are dropped.
        return Enumerable.Range(0, count).Select(i => i < parts.Count ? parts[i] : "").ToArray();
    }
}
