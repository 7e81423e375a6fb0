// Part of the QuestPDF stand-in: fonts. QuestPDF ships Lato; here the font files come from the machine: Debian's
// fonts-lato (Lato Regular, Semibold, Bold and their italics) and fonts-dejavu-core (DejaVu Sans), which .ci/run
// installs. Every family asked for is set in Lato (DejaVu Sans when Lato is not installed); a character Lato lacks
// is taken from DejaVu Sans. PDFsharp measures the text and embeds the fonts as subsets.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using QuestPDF.Infrastructure;

namespace QuestPDF.Engine;

/// <summary>One font at one size, with its line metrics in points and the font that stands in for glyphs it lacks.</summary>
internal sealed class FontFace
{
    private readonly Dictionary<int, bool> _glyphs = new();

    public FontFace(XFont font, FontFace? fallback)
    {
        Font = font;
        Fallback = fallback;
        var metrics = font.Metrics;
        Ascent = (float)(font.Size * metrics.Ascent / metrics.UnitsPerEm);
        Descent = (float)(font.Size * Math.Abs(metrics.Descent) / metrics.UnitsPerEm);
    }

    public XFont Font { get; }
    public FontFace? Fallback { get; }
    public float Ascent { get; }
    public float Descent { get; }

    public bool Has(int codePoint)
    {
        if (!_glyphs.TryGetValue(codePoint, out bool has))
            _glyphs[codePoint] = has = GlyphHelper.GlyphIndexFromCodePoint(codePoint, Font) != 0;
        return has;
    }
}

/// <summary>The fonts of one rendering: faces by style, and text widths measured by PDFsharp.</summary>
internal sealed class Fonts : IDisposable
{
    private const float DefaultSize = 12;
    private readonly Dictionary<(string Family, int Weight, bool Italic, float Size), FontFace> _faces = new();
    private readonly Dictionary<(XFont Font, string Text), float> _widths = new();
    private readonly XGraphics _measure;

    static Fonts() => FontFiles.Register();

    public Fonts()
        => _measure = XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards, null!);

    public FontFace Face(TextStyle style)
    {
        int weight = style.Weight ?? 400;
        bool italic = style.IsItalic ?? false;
        float size = style.Size ?? DefaultSize;
        var fallback = FontFiles.Fallback is { } family && family != FontFiles.Main ? Get(family, weight, italic, size, null) : null;
        return Get(FontFiles.Main, weight, italic, size, fallback);
    }

    /// <summary>The face to set the character at <paramref name="index"/> in: <paramref name="face"/>, or its fallback
    /// when only that has the glyph.</summary>
    public FontFace For(FontFace face, string text, int index)
    {
        int codePoint = char.IsSurrogatePair(text, index) ? char.ConvertToUtf32(text, index) : text[index];
        return face.Fallback is { } fallback && !face.Has(codePoint) && fallback.Has(codePoint) ? fallback : face;
    }

    public float Width(FontFace face, string text)
    {
        if (!_widths.TryGetValue((face.Font, text), out float width))
            _widths[(face.Font, text)] = width = (float)_measure.MeasureString(text, face.Font).Width;
        return width;
    }

    public void Dispose() => _measure.Dispose();

    private FontFace Get(string family, int weight, bool italic, float size, FontFace? fallback)
    {
        if (_faces.TryGetValue((family, weight, italic, size), out var face))
            return face;
        // Semibold is its own family to the resolver; Bold and Italic go through the font style.
        string name = weight is >= 550 and < 650 ? family + FontFiles.SemiboldSuffix : family;
        var style = (weight >= 650, italic) switch
        {
            (true, true) => XFontStyleEx.BoldItalic,
            (true, false) => XFontStyleEx.Bold,
            (false, true) => XFontStyleEx.Italic,
            _ => XFontStyleEx.Regular,
        };
        face = new FontFace(new XFont(name, size, style, new XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode)), fallback);
        _faces[(family, weight, italic, size)] = face;
        return face;
    }
}

/// <summary>PDFsharp's font resolver over the font files installed on the machine.</summary>
internal sealed class FontFiles : IFontResolver
{
    public const string Lato = "Lato";
    public const string DejaVuSans = "DejaVu Sans";
    public const string SemiboldSuffix = " Semibold";

    private static readonly string[] Folders = { "/usr/share/fonts", "/usr/local/share/fonts" };
    private static readonly object Gate = new();
    private static Dictionary<string, string>? _paths;
    private readonly Dictionary<string, byte[]> _data = new();

    /// <summary>The family text is set in: Lato, or DejaVu Sans where Lato is not installed.</summary>
    public static string Main => Has("Lato-Regular") ? Lato
        : Has("DejaVuSans") ? DejaVuSans
        : throw new InvalidOperationException(
            "No font for PDF text: install Debian's fonts-lato or fonts-dejavu-core (Lato-Regular.ttf or DejaVuSans.ttf under /usr/share/fonts).");

    /// <summary>The family for glyphs the main one lacks.</summary>
    public static string? Fallback => Has("DejaVuSans") ? DejaVuSans : null;

    public static void Register()
    {
        lock (Gate)
        {
            if (GlobalFontSettings.FontResolver is not FontFiles)
                GlobalFontSettings.FontResolver = new FontFiles();
        }
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
    {
        bool semibold = familyName.EndsWith(SemiboldSuffix, StringComparison.OrdinalIgnoreCase);
        string family = semibold ? familyName[..^SemiboldSuffix.Length] : familyName;
        if (!family.Equals(DejaVuSans, StringComparison.OrdinalIgnoreCase) && Has("Lato-Regular"))
        {
            string weight = semibold ? "Semibold" : bold ? "Bold" : "";
            string face = "Lato-" + (weight + (italic ? "Italic" : "") is { Length: > 0 } w ? w : "Regular");
            return new FontResolverInfo(Has(face) ? face : "Lato-Regular", Has(face) ? XStyleSimulations.None
                : (bold || semibold ? XStyleSimulations.BoldSimulation : 0) | (italic ? XStyleSimulations.ItalicSimulation : 0));
        }
        string dejaVu = "DejaVuSans" + ((bold || semibold, italic) switch
        {
            (true, true) => "-BoldOblique",
            (true, false) => "-Bold",
            (false, true) => "-Oblique",
            _ => "",
        });
        return Has(dejaVu) ? new FontResolverInfo(dejaVu) : Has("DejaVuSans") ? new FontResolverInfo("DejaVuSans") : null;
    }

    public byte[]? GetFont(string faceName)
    {
        lock (_data)
        {
            if (!_data.TryGetValue(faceName, out var bytes) && Paths().TryGetValue(faceName, out var path))
                _data[faceName] = bytes = File.ReadAllBytes(path);
            return bytes;
        }
    }

    private static bool Has(string faceName) => Paths().ContainsKey(faceName);

    /// <summary>Face name (file name without .ttf) → path, over the font folders.</summary>
    private static Dictionary<string, string> Paths()
    {
        lock (Gate)
        {
            return _paths ??= Folders.Where(Directory.Exists)
                .SelectMany(folder => Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories))
                .GroupBy(path => Path.GetFileNameWithoutExtension(path), StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.OrderBy(p => p, StringComparer.Ordinal).First(), StringComparer.Ordinal);
        }
    }
}
