/*
 * Builds the XML form of the statements and returns it only if it passes validation. Reports that
 * are not ready, or have no compilation date, are refused first, followed by those with an invalid
 * NACE code. The header is assembled from company and period data, with the name wrapped onto two
 * lines, and each statement row becomes an element numbered by its row. The serialized text is
 * checked against the uz-fo schema, and errors are returned in a 422 response.
 */
using System.Globalization;
using System.Xml.Linq;
using Briremex.Api.Features.Filing;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.SingleEntry;

public static class SingleEntryXml
{
    /// <summary>
    /// Elektronická forma závierky podľa rozhrania UZFOv14; výsledok sa pred vrátením
    /// overuje proti schéme <c>uz-fo</c>.
    /// </summary>
    public static string Render(SingleEntryStatementsDto report)
    {
        // The pattern match both enforces and binds a compilation date, which is used for
        // zostaveneDna.
        if (!report.Ready || report.Input.CompiledOn is not DateOnly compiledOn)
            throw ApiException.Conflict("Pred exportom opravte upozornenia v účtovnej závierke.");

        var c = report.Company;
        var (street, number) = FilingXmlVatReturn.SplitStreet(c.Street);

        // Dots and spaces are stripped before the check, so "47.11 1" becomes "47111" and splits
        // into 47, 11 and 1.
        var nace = (c.SkNace ?? "").Replace(".", "").Replace(" ", "");
        if (nace.Length != 5 || !nace.All(char.IsAsciiDigit))
            throw ApiException.BadRequest("V nastaveniach firmy zadajte päťmiestny kód SK NACE.");

        var name = c.Name.Trim().ReplaceLineEndings(" ");
        const int limit = 37;
        int firstLine = Math.Min(name.Length, limit);
        // A name longer than 37 characters breaks at the last space at or before index 37, but
        // only if the rest fits in 37 characters; otherwise it is cut hard at 37. For a
        // 50-character name with a space at index 30, the lines are 30 and 19 characters.
        if (name.Length > limit)
        {
            int breakAt = name.LastIndexOf(' ', limit);
            if (breakAt > 0 && name.Length - breakAt - 1 <= limit) firstLine = breakAt;
        }

        var hlavicka = new XElement("hlavicka",
            new XElement("datumK",
                new XElement("den", report.To.ToString("dd", CultureInfo.InvariantCulture)),
                new XElement("mesiac", report.To.ToString("MM", CultureInfo.InvariantCulture)),
                new XElement("rok", report.To.Year)),
            new XElement("dic", c.Dic),
            new XElement("ico", c.Ico),
            new XElement("skNace", new XElement("k1", nace[..2]), new XElement("k2", nace[2..4]), new XElement("k3", nace[4..])),
            new XElement("uctovnaZavierka", new XElement("riadna", "1"), new XElement("mimoriadna", "0"), new XElement("priebezna", "0")),
            new XElement("zaObdobie", Month("od", report.From), Month("do", report.To)),
            new XElement("bPredObdobie", Month("od", report.PreviousFrom), Month("do", report.PreviousTo)),
            new XElement("nazovUJ", new XElement("riadok", name[..firstLine]), new XElement("riadok", name[firstLine..].TrimStart())),
            new XElement("miestoPodnikania",
                new XElement("ulica", street), new XElement("cislo", number),
                new XElement("psc", c.Zip.Replace(" ", "")), new XElement("obec", c.City),
                new XElement("telefon", c.Phone?.Replace(" ", "")), new XElement("email", c.Email)),
            new XElement("zostaveneDna", compiledOn.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)));

        var ucFo1 = new XElement("ucFo1",
            report.IncomeExpenses.Select(row => new XElement("r" + row.Number, Amount(row.Current))));
        var ucFo2 = new XElement("ucFo2",
            report.AssetsLiabilities.Select(row => new XElement("r" + row.Number,
                new XElement("s1", Amount(row.Previous)), new XElement("s2", Amount(row.Current)))));

        var document = new XDocument(new XDeclaration("1.0", "utf-8", null),
            new XElement("dokument", hlavicka, new XElement("telo", ucFo1, ucFo2)));
        // The declaration is prepended by hand because XDocument.ToString omits it.
        var xml = document.Declaration + "\n" + document;

        var check = XsdValidator.Validate("uz-fo", xml);
        if (!check.Valid)
            throw new ApiException(422, "Chyba exportu UZFOv14",
                "Účtovná závierka neprešla kontrolou schémou Finančnej správy.",
                new Dictionary<string, string[]> { ["xsd"] = check.Errors.Select(e => e.Message).ToArray() });

        return xml;
    }

    private static XElement Month(string name, DateOnly? date) =>
        new(name, new XElement("mesiac", date?.Month), new XElement("rok", date?.Year));

    /// <summary>
    /// The format "0" prints whole numbers without grouping. A null amount leaves its element
    /// empty.
    /// </summary>
    private static string? Amount(decimal? amount) =>
        amount?.ToString("0", CultureInfo.InvariantCulture);
}
