// Part of the QuestPDF stand-in: images (Image(byte[]) with FitWidth/FitHeight), the horizontal line, and the
// canvas that draws fragments onto a PDFsharp page. PDFsharp reads JPEG, BMP, GIF and most PNGs itself; other
// images (QRCoder's 1-bit greyscale PNG among them) are decoded by StbImageSharp and handed to PDFsharp as a BMP.
using System.Buffers.Binary;
using System.Globalization;
using PdfSharp.Drawing;
using StbImageSharp;

namespace QuestPDF.Engine;

internal sealed class ImageElement : Element
{
    private readonly byte[] _data;

    public ImageElement(byte[] data) => _data = data;

    public ImageFit Fit { get; set; } = ImageFit.Width;

    public override Layout Layout(Env env, float width, float height)
    {
        var image = env.Context.Image(_data);
        float aspect = image.PixelHeight / (float)Math.Max(1, image.PixelWidth);
        float w = width, h = width * aspect;
        if (Fit == ImageFit.Height && height < Unbounded && height / aspect <= width)
            (w, h) = (height / aspect, height);
        if (h > height + Epsilon)
            return Engine.Layout.NoRoom(this);
        return Engine.Layout.Whole(new Picture(image, w, h));
    }

    private sealed class Picture : Fragment
    {
        private readonly XImage _image;

        public Picture(XImage image, float width, float height) : base(width, height) => _image = image;

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
            => canvas.Image(_image, x, y, Width, Height);
    }
}

internal sealed class LineElement : Element
{
    private readonly float _thickness;

    public LineElement(float thickness) => _thickness = thickness;

    public string Color { get; set; } = Helpers.Colors.Black;

    public override Layout Layout(Env env, float width, float height)
        => _thickness > height + Epsilon ? Engine.Layout.NoRoom(this) : Engine.Layout.Whole(new Rule(this));

    private sealed class Rule : Fragment
    {
        private readonly LineElement _line;

        public Rule(LineElement line) : base(0, line._thickness) => _line = line;

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
            => canvas.Line(_line.Color, _line._thickness, x, y + _line._thickness / 2, x + width, y + _line._thickness / 2);
    }
}

/// <summary>What one GeneratePdf call shares across its layout passes: the fonts and the decoded images.</summary>
internal sealed class RenderContext : IDisposable
{
    private readonly Dictionary<byte[], XImage> _images = new(ReferenceEqualityComparer.Instance);

    public Fonts Fonts { get; } = new();

    public XImage Image(byte[] data)
    {
        if (!_images.TryGetValue(data, out var image))
            _images[data] = image = Images.Load(data);
        return image;
    }

    public void Dispose()
    {
        Fonts.Dispose();
        foreach (var image in _images.Values)
            image.Dispose();
    }
}

internal static class Images
{
    public static XImage Load(byte[] data)
    {
        try
        {
            return XImage.FromStream(new MemoryStream(data, writable: false));
        }
        catch (Exception e) when (e is InvalidOperationException or NotSupportedException or ArgumentException or IOException)
        {
            // a format PDFsharp does not read: decoded below
        }
        ImageResult decoded;
        try
        {
            decoded = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
        }
        catch (Exception e)
        {
            throw new InvalidOperationException("The image is in a format that can't be read (PNG, JPEG, BMP or GIF expected).", e);
        }
        return XImage.FromStream(new MemoryStream(Bitmap(decoded)));
    }

    /// <summary>A 24-bit BMP of the pixels, transparency blended onto white.</summary>
    private static byte[] Bitmap(ImageResult image)
    {
        int stride = (image.Width * 3 + 3) & ~3;
        var bmp = new byte[54 + stride * image.Height];
        var span = bmp.AsSpan();
        span[0] = (byte)'B';
        span[1] = (byte)'M';
        BinaryPrimitives.WriteInt32LittleEndian(span[2..], bmp.Length);
        BinaryPrimitives.WriteInt32LittleEndian(span[10..], 54);
        BinaryPrimitives.WriteInt32LittleEndian(span[14..], 40);
        BinaryPrimitives.WriteInt32LittleEndian(span[18..], image.Width);
        BinaryPrimitives.WriteInt32LittleEndian(span[22..], image.Height);
        BinaryPrimitives.WriteInt16LittleEndian(span[26..], 1);
        BinaryPrimitives.WriteInt16LittleEndian(span[28..], 24);
        BinaryPrimitives.WriteInt32LittleEndian(span[34..], stride * image.Height);
        BinaryPrimitives.WriteInt32LittleEndian(span[38..], 2835);
        BinaryPrimitives.WriteInt32LittleEndian(span[42..], 2835);
        for (int y = 0; y < image.Height; y++)
        {
            int row = 54 + (image.Height - 1 - y) * stride;
            for (int x = 0; x < image.Width; x++)
            {
                int p = (y * image.Width + x) * 4;
                int alpha = image.Data[p + 3];
                for (int c = 0; c < 3; c++)
                    bmp[row + x * 3 + 2 - c] = (byte)((image.Data[p + c] * alpha + 255 * (255 - alpha)) / 255);
            }
        }
        return bmp;
    }
}

/// <summary>Draws onto one PDFsharp page, in points from the top left. The page's graphics are opened at the first
/// drawing, so that a page with nothing on it gets no (empty) content stream.</summary>
internal sealed class Canvas : IDisposable
{
    private readonly PdfSharp.Pdf.PdfPage _page;
    private XGraphics? _graphics;

    public Canvas(PdfSharp.Pdf.PdfPage page) => _page = page;

    private XGraphics Graphics => _graphics ??= XGraphics.FromPdfPage(_page);

    public void Fill(string color, float x, float y, float width, float height)
        => Graphics.DrawRectangle(new XSolidBrush(ParseColor(color)), x, y, width, height);

    public void Line(string color, float thickness, float x1, float y1, float x2, float y2)
        => Graphics.DrawLine(new XPen(ParseColor(color), thickness), x1, y1, x2, y2);

    public void Text(string text, XFont font, XColor color, float x, float baseline)
        => Graphics.DrawString(text, font, new XSolidBrush(color), x, baseline, XStringFormats.BaseLineLeft);

    public void Image(XImage image, float x, float y, float width, float height)
        => Graphics.DrawImage(image, x, y, width, height);

    public void Dispose() => _graphics?.Dispose();

    /// <summary>#RGB, #RRGGBB or #AARRGGBB.</summary>
    public static XColor ParseColor(string color)
    {
        string hex = color.TrimStart('#');
        if (hex.Length == 3)
            hex = string.Concat(hex.Select(c => new string(c, 2)));
        if (hex.Length == 6)
            hex = "FF" + hex;
        if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint argb))
            throw new ArgumentException($"'{color}' is not a colour (#RRGGBB expected).", nameof(color));
        return XColor.FromArgb(argb);
    }
}
