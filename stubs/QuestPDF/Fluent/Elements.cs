// Stands in for QuestPDF.Fluent's element extensions on IContainer (padding, alignment, borders, background, size
// limits, Column/Row/Table/Text/Image/LineHorizontal/Element) and for ImageDescriptor, LineDescriptor and
// ColumnSpan, with only the overloads the API's PDF files call. Each call puts an element into the slot and,
// where the chain goes on, returns the element's inner slot.
using QuestPDF.Engine;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public static class ElementExtensions
{
    public static IContainer Padding(this IContainer container, float value) => container.Pad(value, value, value, value);
    public static IContainer PaddingVertical(this IContainer container, float value) => container.Pad(0, value, 0, value);
    public static IContainer PaddingHorizontal(this IContainer container, float value) => container.Pad(value, 0, value, 0);
    public static IContainer PaddingTop(this IContainer container, float value) => container.Pad(0, value, 0, 0);
    public static IContainer PaddingBottom(this IContainer container, float value) => container.Pad(0, 0, 0, value);
    public static IContainer PaddingLeft(this IContainer container, float value) => container.Pad(value, 0, 0, 0);
    public static IContainer PaddingRight(this IContainer container, float value) => container.Pad(0, 0, value, 0);

    public static IContainer AlignRight(this IContainer container) => Slot.Of(container).Put(new AlignElement(HAlign.Right, null)).Inner;
    public static IContainer AlignCenter(this IContainer container) => Slot.Of(container).Put(new AlignElement(HAlign.Center, null)).Inner;
    public static IContainer AlignMiddle(this IContainer container) => Slot.Of(container).Put(new AlignElement(null, VAlign.Middle)).Inner;
    public static IContainer AlignBottom(this IContainer container) => Slot.Of(container).Put(new AlignElement(null, VAlign.Bottom)).Inner;

    public static IContainer Border(this IContainer container, float width) => container.Borders(width, width, width, width);
    public static IContainer BorderTop(this IContainer container, float width) => container.Borders(width, null, null, null);
    public static IContainer BorderBottom(this IContainer container, float width) => container.Borders(null, null, width, null);

    /// <summary>Colours the border set just before (Border, BorderTop, BorderBottom).</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        var border = BorderToExtend(container) ?? Slot.Of(container).Put(new BorderElement());
        border.Color = color;
        return border.Inner;
    }

    public static IContainer Background(this IContainer container, string color)
        => Slot.Of(container).Put(new BackgroundElement(color)).Inner;

    public static IContainer Width(this IContainer container, float value)
        => Slot.Of(container).Put(new SizeElement { Width = value }).Inner;

    public static IContainer Height(this IContainer container, float value)
        => Slot.Of(container).Put(new SizeElement { Height = value }).Inner;

    public static IContainer MaxHeight(this IContainer container, float value)
        => Slot.Of(container).Put(new SizeElement { MaxHeight = value }).Inner;

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var column = new ColumnDescriptor();
        handler(column);
        Slot.Of(container).Put(column.Column);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var row = new RowDescriptor();
        handler(row);
        Slot.Of(container).Put(row.Row);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var table = new TableDescriptor();
        handler(table);
        Slot.Of(container).Put(table.Table);
    }

    /// <summary>A text block of one span; the returned descriptor styles it.</summary>
    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var span = new TextBlockDescriptor(text ?? "");
        Slot.Of(container).Put(new TextElement(new[] { span }));
        return span;
    }

    /// <summary>A text block of several spans (text, page number, total pages).</summary>
    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var text = new TextDescriptor();
        handler(text);
        Slot.Of(container).Put(new TextElement(text.Spans));
    }

    /// <summary>An image from the file's bytes (PNG, JPEG, BMP, GIF …), scaled to the width by default.</summary>
    public static ImageDescriptor Image(this IContainer container, byte[] data)
        => new(Slot.Of(container).Put(new ImageElement(data)));

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness)
        => new(Slot.Of(container).Put(new LineElement(thickness)));

    /// <summary>The cell spans this many columns; call it first on the cell.</summary>
    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((CellSlot)cell).Span = (int)Math.Max(1, columns);
        return cell;
    }

    private static IContainer Pad(this IContainer container, float left, float top, float right, float bottom)
        => Slot.Of(container).Put(new PaddingElement(left, top, right, bottom)).Inner;

    private static IContainer Borders(this IContainer container, float? top, float? right, float? bottom, float? left)
    {
        var border = BorderToExtend(container) ?? Slot.Of(container).Put(new BorderElement());
        border.Top = top ?? border.Top;
        border.Right = right ?? border.Right;
        border.Bottom = bottom ?? border.Bottom;
        border.Left = left ?? border.Left;
        return border.Inner;
    }

    /// <summary>The border whose still empty inner slot this is, so that BorderTop(…).BorderColor(…) make one border.</summary>
    private static BorderElement? BorderToExtend(IContainer container)
    {
        var slot = Slot.Of(container);
        return slot.Child is null && slot.Owner is BorderElement border ? border : null;
    }
}

public sealed class ImageDescriptor
{
    private readonly ImageElement _image;

    internal ImageDescriptor(ImageElement image) => _image = image;

    /// <summary>As wide as the space, height by the aspect ratio.</summary>
    public ImageDescriptor FitWidth()
    {
        _image.Fit = ImageFit.Width;
        return this;
    }

    /// <summary>As high as the space (e.g. a MaxHeight), width by the aspect ratio, never wider than the space.</summary>
    public ImageDescriptor FitHeight()
    {
        _image.Fit = ImageFit.Height;
        return this;
    }
}

public sealed class LineDescriptor
{
    private readonly LineElement _line;

    internal LineDescriptor(LineElement line) => _line = line;

    public LineDescriptor LineColor(string color)
    {
        _line.Color = color;
        return this;
    }
}
