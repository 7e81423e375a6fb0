// Stands in for QuestPDF.Infrastructure: IContainer (the slot every fluent call fills), the table cell slot,
// Unit, LicenseType and TextStyle, with only the members the API's PDF files call.
using System.Globalization;

namespace QuestPDF.Infrastructure;

/// <summary>A slot that takes one element; the fluent extensions (QuestPDF.Fluent) fill it.</summary>
public interface IContainer;

/// <summary>A table cell's slot (TableDescriptor.Cell / TableCellDescriptor.Cell); ColumnSpan applies to it.</summary>
public interface ITableCellContainer : IContainer;

public enum Unit
{
    Millimetre,
}

public enum LicenseType
{
    Community,
}

/// <summary>An immutable set of text properties; unset ones come from the page's default style.</summary>
public sealed class TextStyle
{
    private TextStyle()
    {
    }

    private TextStyle(TextStyle other)
    {
        Size = other.Size;
        Family = other.Family;
        Color = other.Color;
        Weight = other.Weight;
        IsItalic = other.IsItalic;
    }

    public static TextStyle Default { get; } = new();

    internal float? Size { get; private init; }
    internal string? Family { get; private init; }
    internal string? Color { get; private init; }
    internal int? Weight { get; private init; }
    internal bool? IsItalic { get; private init; }

    public TextStyle FontSize(float value) => new(this) { Size = value };
    public TextStyle FontFamily(string value) => new(this) { Family = value };
    public TextStyle FontColor(string color) => new(this) { Color = color };
    public TextStyle SemiBold() => new(this) { Weight = 600 };

    internal TextStyle Bold() => new(this) { Weight = 700 };
    internal TextStyle Italic() => new(this) { IsItalic = true };

    /// <summary>This style's set properties over <paramref name="under"/>.</summary>
    internal TextStyle Over(TextStyle under) => new()
    {
        Size = Size ?? under.Size,
        Family = Family ?? under.Family,
        Color = Color ?? under.Color,
        Weight = Weight ?? under.Weight,
        IsItalic = IsItalic ?? under.IsItalic,
    };
}

internal static class Units
{
    public static float ToPoints(float value, Unit unit) => unit switch
    {
        Unit.Millimetre => value * 72f / 25.4f,
        _ => throw new ArgumentOutOfRangeException(nameof(unit), unit.ToString(CultureInfo.InvariantCulture)),
    };
}
