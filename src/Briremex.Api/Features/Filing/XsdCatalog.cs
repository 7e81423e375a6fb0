/*
 * Picks an official filing XSD schema by form type, forced version or period, reads it from the
 * assembly's embedded resources, and checks XML against it. Resolve chooses an XsdInfo from the
 * All table. SchemaSet loads that schema text through Read and compiles it once per version
 * string. Validate first scans the XML for its root element and namespace, then reads the whole
 * document through a schema-validating reader. It gathers every problem with its line and column,
 * so a malformed document or schema violation becomes a listed error rather than an exception.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using Briremex.Api.Infrastructure;

namespace Briremex.Api.Features.Filing;

/// <summary>Metadáta jednej oficiálnej XSD schémy (vkladaná ako embedded resource).</summary>
public sealed record XsdInfo(string Typ, string Version, string Form, DateOnly ValidFrom,
    DateOnly? ValidTo, string RootElement, string? Namespace)
{
    /// <summary>
    /// Builds the end of the embedded resource name from the type and version, with hyphens turned
    /// into underscores: Typ "dph-dp" with Version "dph2025" gives ".dph_dp.dph2025.xsd".
    /// </summary>
    public string ResourceSuffix => $".{Typ.Replace('-', '_')}.{Version}.xsd";
}

/// <summary>Katalóg oficiálnych XSD schém EKR Finančnej správy (vkladané do binárky).</summary>
public static class XsdCatalog
{
    public const string UzPod = "uz-pod";
    public const string UzMuj = "uz-muj";
    public const string UzFo = "uz-fo";

    /// <summary>Podporované typy XML formulárov.</summary>
    public static readonly IReadOnlyList<string> Types = ["dph-dp", "dph-kv", "dph-sv", "dppo", "dpfo-b", "dmv", "uz-pod", "uz-muj", "uz-fo"];

    /// <summary>
    /// Resolve and SchemaSet expect one entry per Version string, because the compiled-schema cache
    /// is keyed by Version alone. ValidTo null marks the open-ended newest version of a type.
    /// Namespace is null where the root element needs no particular namespace.
    /// </summary>
    public static readonly IReadOnlyList<XsdInfo> All =
    [
        // DPH – Daňové priznanie (od 2025-07-01: 2025; do 2025-06-30: 2021; do 2020-12-31: 2020)
        new("dph-dp", "dph2025", "DPHv25", new(2025, 7, 1), null, "dokument", null),
        new("dph-dp", "dph2021", "DPHv21", new(2021, 1, 1), new(2025, 6, 30), "dokument", null),
        new("dph-dp", "dph2020", "DPH2020", new(2020, 1, 1), new(2020, 12, 31), "dokument", null),
        // DPH – Kontrolný výkaz
        new("dph-kv", "kv_dph_2025", "KVDPHv25", new(2025, 1, 1), null, "KVDPH_2025",
            "https://ekr.financnasprava.sk/Formulare/XSD/kv_dph_2025.xsd"),
        new("dph-kv", "kv_dph_2023", "KVDPHv23", new(2023, 7, 1), new(2024, 12, 31), "KVDPH",
            "https://ekr.financnasprava.sk/Formulare/XSD/kv_dph_2023.xsd"),
        new("dph-kv", "kv_dph_2021", "KVDPHv21", new(2021, 1, 1), new(2023, 6, 30), "KVDPH",
            "https://ekr.financnasprava.sk/Formulare/XSD/kv_dph_2021.xsd"),
        // DPH – Súpis prijatých a vystavených faktúr
        new("dph-sv", "svdph20", "SVDPHv20", new(2020, 1, 1), null, "dokument", null),
        // DPFO B / DPPO / DMV
        new("dpfo-b", "dpfo_b2025", "DPFOBv25", new(2025, 1, 1), new(2025, 12, 31), "dokument", null),
        new("dppo", "dppo2025", "DPPOv25", new(2025, 1, 1), new(2025, 12, 31), "dokument", null),
        new("dppo", "dppo2024", "DPPOv24", new(2024, 1, 1), new(2024, 12, 31), "dokument", null),
        new("dppo", "dppo2022", "DPPOv22", new(2022, 1, 1), new(2023, 12, 31), "dokument", null),
        new("dmv", "dmv2025", "DMVv25", new(2025, 1, 1), null, "dokument", null),
        new("dmv", "dmv2020", "DMVv20", new(2020, 1, 1), new(2024, 12, 31), "dokument", null),
        // Účtovné závierky (POD / FO / MÚJ)
        new("uz-pod", "uzpod_2014", "UZPODv14", new(2014, 12, 31), null, "dokument", null),
        new("uz-fo", "uzfo_2014", "UZFOv14", new(2014, 12, 31), null, "dokument", null),
        new("uz-muj", "uzmuj_2014", "UZMUJv14", new(2014, 12, 31), null, "dokument", null),
    ];

    /// <summary>
    /// Lowercases but does not trim, so a value with surrounding spaces is rejected here even
    /// though Resolve would accept it.
    /// </summary>
    public static bool IsKnownType(string? typ) => typ is not null && Types.Contains(typ.ToLowerInvariant());

    /// <summary>Schéma pre typ; <paramref name="version"/> (napr. „dph2021“) vynútí verziu,
    /// inak sa zvolí podľa obdobia (posledná platná k dátumu), bez obdobia najnovšia.</summary>
    public static XsdInfo Resolve(string? typ, string? version = null, DateOnly? period = null)
    {
        var key = (typ ?? "").Trim().ToLowerInvariant();
        // Sorted newest first, so the first match in each lookup below is the latest version that
        // qualifies.
        var candidates = All.Where(x => x.Typ == key).OrderByDescending(x => x.ValidFrom).ToList();
        if (candidates.Count == 0)
            throw ApiException.BadRequest($"Neznámy typ podania „{typ}“. Povolené: {string.Join(", ", Types)}.");

        // An explicit version overrides any period and matches either the Version or the Form
        // name, ignoring case, so "dph2021" and "DPHv21" pick the same entry.
        if (!string.IsNullOrWhiteSpace(version))
            return candidates.FirstOrDefault(x => x.Version.Equals(version.Trim(), StringComparison.OrdinalIgnoreCase)
                                                  || x.Form.Equals(version.Trim(), StringComparison.OrdinalIgnoreCase))
                   ?? throw ApiException.BadRequest($"Typ {key} nemá verziu schémy „{version}“. Dostupné: {string.Join(", ", candidates.Select(x => x.Version))}.");

        if (period is { } p)
        {
            // Takes the newest entry whose range contains the period; an open ValidTo counts as no
            // upper limit.
            var pick = candidates.FirstOrDefault(x => x.ValidFrom <= p && (x.ValidTo is null || p <= x.ValidTo));
            // For dppo and dpfo-b an uncovered period is an error carrying a machine-readable
            // code; the other types fall through to the fallback below.
            if (pick is null && key == "dppo")
                throw ApiException.BadRequest(
                    $"Pre obdobie {p:yyyy} nie je v katalógu overená schéma DPPO.",
                    "dppo_form_year");
            if (pick is null && key == "dpfo-b")
                throw ApiException.BadRequest(
                    "Pre vybrané obdobie nie je v katalógu overená schéma DPFO typu B.",
                    "dpfo_year");
            // Any period no entry covers, whether before the oldest entry, after a closed newest
            // entry or in a gap, falls back to the oldest entry, which is the last after the
            // descending sort.
            return pick ?? candidates.Last(); // pred najstarším obdobím → najstaršia verzia
        }

        // With neither a version nor a period, the newest entry is used.
        return candidates[0];
    }

    public static string Read(XsdInfo info)
    {
        var asm = typeof(XsdCatalog).Assembly;
        // Matches by suffix, ignoring case, because the full resource name also carries the
        // assembly's default namespace and folder path; the first match wins.
        var name = asm.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith(info.ResourceSuffix, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Embedded XSD {info.Typ}/{info.Version} not found – is Features/Filing/Xsd/**/*.xsd embedded (Briremex.Api.csproj)?");
        using var stream = asm.GetManifestResourceStream(name)!;
        using var rd = new StreamReader(stream);
        return rd.ReadToEnd();
    }
}

/// <summary>Jedna chyba/varovanie s pozíciou v XML (pre editor k chybe skoč).</summary>
public sealed record FilingValidationError(int Line, int Column, string Message, string Severity = "error");

/// <summary>Výsledok overenia voči XSD schéme.</summary>
public sealed record FilingValidationResult(
    bool Valid,
    IReadOnlyList<FilingValidationError> Errors,
    string XsdVersion,
    string Typ,
    string Form);

/// <summary>Overenie XML voči oficiálnej XSD schéme EKR. Schémy sa kompilujú raz a cachujú.</summary>
public static class XsdValidator
{
    /// <summary>
    /// Shared by all threads and callers. A compiled set is reused for every later validation of
    /// the same version.
    /// </summary>
    private static readonly ConcurrentDictionary<string, XmlSchemaSet> Compiled = new();

    /// <summary>
    /// ConcurrentDictionary may run the factory more than once if two threads miss at the same
    /// time, but only one compiled set is stored and returned to both.
    /// </summary>
    public static XmlSchemaSet SchemaSet(XsdInfo info) => Compiled.GetOrAdd(info.Version, _ =>
    {
        var set = new XmlSchemaSet();
        // null = použiť targetNamespace schémy
        using var rd = XmlReader.Create(new StringReader(XsdCatalog.Read(info)));
        set.Add(null, rd);
        set.Compile();
        return set;
    });

    public static FilingValidationResult Validate(string typ, string xml, string? version = null, DateOnly? period = null)
        => Validate(XsdCatalog.Resolve(typ, version, period), xml);

    /// <summary>
    /// The result is built from whatever errors were gathered; only XML exceptions are caught, so a
    /// missing resource or schema compile failure from SchemaSet still propagates.
    /// </summary>
    public static FilingValidationResult Validate(XsdInfo info, string xml)
    {
        var errors = new List<FilingValidationError>();
        // Empty or whitespace-only input is reported at position 0,0 without parsing.
        if (string.IsNullOrWhiteSpace(xml))
        {
            errors.Add(new(0, 0, "XML je prázdne.", "error"));
            return new(false, errors, info.Version, info.Typ, info.Form);
        }

        // kontrola koreňového elementu a jeho menného priestoru pred XSD validáciou
        try
        {
            using var scan = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
            // Skips the declaration, comments and whitespace and stops at the first element.
            // Content after the root start tag is not read here, so later syntax errors surface in
            // the validating pass.
            while (scan.Read() && scan.NodeType != XmlNodeType.Element) { }
            if (scan.NodeType == XmlNodeType.Element)
            {
                var li = (IXmlLineInfo)scan;
                // A wrong root name or namespace is recorded but does not stop the schema pass, so
                // the user sees these messages alongside the schema errors.
                if (!string.Equals(scan.LocalName, info.RootElement, StringComparison.Ordinal))
                    errors.Add(new(li.LineNumber, li.LinePosition,
                        $"Koreňový element „{scan.LocalName}“ nezodpovedá schéme {info.Form} (očakáva sa „{info.RootElement}“).", "error"));
                else if (info.Namespace is { } ns && scan.NamespaceURI != ns)
                    errors.Add(new(li.LineNumber, li.LinePosition,
                        $"Koreňový element musí byť v mennom priestore {ns} (xmlns), má „{scan.NamespaceURI}“.", "error"));
            }
        }
        catch (XmlException ex)
        {
            // A syntax error before or at the root aborts early, because the validating pass would
            // only repeat it.
            errors.Add(new(ex.LineNumber, ex.LinePosition, "XML nie je správne utvorené: " + ex.Message, "error"));
            return new(false, errors, info.Version, info.Typ, info.Form);
        }

        var settings = new XmlReaderSettings
        {
            ValidationType = ValidationType.Schema,
            DtdProcessing = DtdProcessing.Prohibit, // XXE ochrana: externé XSD/DTD sa nesťahujú
        };
        settings.Schemas.Add(SchemaSet(info));
        // Warnings are collected too but marked "warning", and they do not make the result
        // invalid.
        settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
        // With a handler attached, schema violations are reported here instead of thrown, so
        // reading continues and every violation is listed. An event without an exception gets
        // position 0,0.
        settings.ValidationEventHandler += (_, e) => errors.Add(new(
            e.Exception?.LineNumber ?? 0,
            e.Exception?.LinePosition ?? 0,
            e.Message,
            e.Severity == XmlSeverityType.Warning ? "warning" : "error"));

        try
        {
            using var reader = XmlReader.Create(new StringReader(xml), settings);
            // Reading to the end drives validation; the content itself is discarded.
            while (reader.Read()) { }
        }
        catch (XmlException ex)
        {
            errors.Add(new(ex.LineNumber, ex.LinePosition, "XML nie je správne utvorené: " + ex.Message, "error"));
        }

        // Valid when no entry is an error. An empty list passes, and a list holding only warnings
        // also passes.
        return new(errors.All(e => e.Severity == "warning"), errors, info.Version, info.Typ, info.Form);
    }
}
