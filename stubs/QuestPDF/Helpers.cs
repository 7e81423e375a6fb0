// Stands in for QuestPDF.Helpers: the colours (hex strings) the API's PDF files name, PageSizes.A4 and
// PageSize.Landscape().
namespace QuestPDF.Helpers;

public static class Colors
{
    public const string Black = "#000000";
    public const string White = "#FFFFFF";

    public static class Grey
    {
        public const string Lighten4 = "#F5F5F5";
        public const string Lighten3 = "#EEEEEE";
        public const string Lighten2 = "#E0E0E0";
        public const string Lighten1 = "#BDBDBD";
        public const string Medium = "#9E9E9E";
        public const string Darken1 = "#757575";
        public const string Darken2 = "#616161";
        public const string Darken3 = "#424242";
    }

    public static class Red
    {
        public const string Darken2 = "#D32F2F";
    }

    public static class Orange
    {
        public const string Darken2 = "#F57C00";
        public const string Darken3 = "#EF6C00";
    }

    public static class Blue
    {
        public const string Darken2 = "#1976D2";
    }
}

/// <summary>A page size in points.</summary>
public sealed class PageSize
{
    internal PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    internal float Width { get; }
    internal float Height { get; }

    public PageSize Landscape() => new(Math.Max(Width, Height), Math.Min(Width, Height));
}

public static class PageSizes
{
    /// <summary>210 × 297 mm.</summary>
    public static PageSize A4 { get; } = new(210f * 72f / 25.4f, 297f * 72f / 25.4f);
}
