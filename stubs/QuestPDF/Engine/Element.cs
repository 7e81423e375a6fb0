// Part of the QuestPDF stand-in: the layout model behind the fluent calls. An element is laid out into a width and
// the height left on the page; it answers with the fragment that fits (drawn later) and the element that is left
// over for the next page. The decorators (padding, border, background, alignment, size limits) are here.
using QuestPDF.Infrastructure;

namespace QuestPDF.Engine;

internal enum HAlign { Left, Center, Right }

internal enum VAlign { Top, Middle, Bottom }

internal enum SpanKind { Text, PageNumber, TotalPages }

internal enum ImageFit { Width, Height }

/// <summary>What layout needs from the page: the render context, the page numbers, the default text style and the
/// horizontal alignment that text inherits from an AlignRight/AlignCenter above it.</summary>
internal sealed record Env(RenderContext Context, int Page, int TotalPages, TextStyle Style, HAlign TextAlign);

/// <summary>The result of laying an element out: <see cref="Done"/> is what fits (null: nothing fits, try the next
/// page), <see cref="Rest"/> what is left for the next page (null: the element is complete).</summary>
internal readonly record struct Layout(Fragment? Done, Element? Rest)
{
    public static Layout NoRoom(Element element) => new(null, element);

    public static Layout Whole(Fragment fragment) => new(fragment, null);
}

/// <summary>A laid-out piece with its natural size. The parent draws it into a box at least as large.</summary>
internal abstract class Fragment
{
    protected Fragment(float width, float height)
    {
        Width = width;
        Height = height;
    }

    public float Width { get; }
    public float Height { get; }

    public abstract void Draw(Canvas canvas, float x, float y, float width, float height);
}

internal sealed class EmptyFragment : Fragment
{
    public EmptyFragment(float width = 0, float height = 0) : base(width, height)
    {
    }

    public override void Draw(Canvas canvas, float x, float y, float width, float height)
    {
    }
}

internal abstract class Element
{
    /// <summary>The height given where there is no page bottom (headers, footers, a continuous page).</summary>
    public const float Unbounded = 1e7f;

    public const float Epsilon = 0.01f;

    public abstract Layout Layout(Env env, float width, float height);
}

/// <summary>The container a fluent call fills: it holds at most one element.</summary>
internal class Slot : Element, IContainer
{
    public Element? Child { get; private set; }

    /// <summary>The decorator this is the inner slot of, if any.</summary>
    public Element? Owner { get; init; }

    public static Slot Of(IContainer container)
        => container as Slot ?? throw new ArgumentException("The container does not come from this library.", nameof(container));

    public static Slot Holding(Element? child) => new() { Child = child };

    public T Put<T>(T element) where T : Element
    {
        if (Child is not null)
            throw new InvalidOperationException("The container already holds an element; a container takes one.");
        Child = element;
        return element;
    }

    public override Layout Layout(Env env, float width, float height)
        => Child is null ? Engine.Layout.Whole(new EmptyFragment()) : Child.Layout(env, width, height);
}

internal sealed class CellSlot : Slot, ITableCellContainer
{
    public int Span { get; set; } = 1;
}

/// <summary>A width: points, or a share of what the fixed widths leave.</summary>
internal readonly record struct WidthSpec
{
    public WidthSpec(float size, bool relative)
    {
        Size = size;
        Relative = relative;
    }

    public float Size { get; }
    public bool Relative { get; }

    public static float[] Resolve(IReadOnlyList<WidthSpec> specs, float total)
    {
        float fixedSum = specs.Where(s => !s.Relative).Sum(s => s.Size);
        float shares = specs.Where(s => s.Relative).Sum(s => s.Size);
        float left = Math.Max(0, total - fixedSum);
        return specs.Select(s => s.Relative ? (shares > 0 ? left * s.Size / shares : 0) : s.Size).ToArray();
    }
}

/// <summary>An element around one inner slot; its decoration repeats on each page its content runs onto.</summary>
internal abstract class Decorator : Element
{
    protected Decorator() => Inner = new Slot { Owner = this };

    public Slot Inner { get; private set; }

    protected Element? Around(Element? rest)
    {
        if (rest is null)
            return null;
        var copy = (Decorator)MemberwiseClone();
        copy.Inner = Slot.Holding(rest);
        return copy;
    }
}

internal sealed class PaddingElement : Decorator
{
    private readonly float _left, _top, _right, _bottom;

    public PaddingElement(float left, float top, float right, float bottom)
        => (_left, _top, _right, _bottom) = (left, top, right, bottom);

    public override Layout Layout(Env env, float width, float height)
    {
        if (height + Epsilon < _top + _bottom)
            return Engine.Layout.NoRoom(this);
        var inner = Inner.Layout(env, Math.Max(0, width - _left - _right), Math.Max(0, height - _top - _bottom));
        if (inner.Done is null)
            return Engine.Layout.NoRoom(this);
        return new(new Padded(inner.Done, _left, _top, _right, _bottom), Around(inner.Rest));
    }

    private sealed class Padded : Fragment
    {
        private readonly Fragment _inner;
        private readonly float _left, _top, _right, _bottom;

        public Padded(Fragment inner, float left, float top, float right, float bottom)
            : base(inner.Width + left + right, inner.Height + top + bottom)
            => (_inner, _left, _top, _right, _bottom) = (inner, left, top, right, bottom);

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
            => _inner.Draw(canvas, x + _left, y + _top, Math.Max(0, width - _left - _right), Math.Max(0, height - _top - _bottom));
    }
}

/// <summary>Lines along the edges of the box; they take no room.</summary>
internal sealed class BorderElement : Decorator
{
    public float Top { get; set; }
    public float Right { get; set; }
    public float Bottom { get; set; }
    public float Left { get; set; }
    public string Color { get; set; } = Helpers.Colors.Black;

    public override Layout Layout(Env env, float width, float height)
    {
        var inner = Inner.Layout(env, width, height);
        return inner.Done is null
            ? Engine.Layout.NoRoom(this)
            : new(new Bordered(inner.Done, this), Around(inner.Rest));
    }

    private sealed class Bordered : Fragment
    {
        private readonly Fragment _inner;
        private readonly BorderElement _border;

        public Bordered(Fragment inner, BorderElement border) : base(inner.Width, inner.Height)
            => (_inner, _border) = (inner, border);

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
        {
            _inner.Draw(canvas, x, y, width, height);
            var b = _border;
            if (b.Top > 0) canvas.Line(b.Color, b.Top, x, y, x + width, y);
            if (b.Bottom > 0) canvas.Line(b.Color, b.Bottom, x, y + height, x + width, y + height);
            if (b.Left > 0) canvas.Line(b.Color, b.Left, x, y, x, y + height);
            if (b.Right > 0) canvas.Line(b.Color, b.Right, x + width, y, x + width, y + height);
        }
    }
}

internal sealed class BackgroundElement : Decorator
{
    private readonly string _color;

    public BackgroundElement(string color) => _color = color;

    public override Layout Layout(Env env, float width, float height)
    {
        var inner = Inner.Layout(env, width, height);
        return inner.Done is null
            ? Engine.Layout.NoRoom(this)
            : new(new Filled(inner.Done, _color), Around(inner.Rest));
    }

    private sealed class Filled : Fragment
    {
        private readonly Fragment _inner;
        private readonly string _color;

        public Filled(Fragment inner, string color) : base(inner.Width, inner.Height) => (_inner, _color) = (inner, color);

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
        {
            canvas.Fill(_color, x, y, width, height);
            _inner.Draw(canvas, x, y, width, height);
        }
    }
}

/// <summary>Gives the content its natural size on the aligned axis and places it in the box.</summary>
internal sealed class AlignElement : Decorator
{
    private readonly HAlign? _horizontal;
    private readonly VAlign? _vertical;

    public AlignElement(HAlign? horizontal, VAlign? vertical) => (_horizontal, _vertical) = (horizontal, vertical);

    public override Layout Layout(Env env, float width, float height)
    {
        var inner = Inner.Layout(_horizontal is { } h ? env with { TextAlign = h } : env, width, height);
        return inner.Done is null
            ? Engine.Layout.NoRoom(this)
            : new(new Aligned(inner.Done, _horizontal, _vertical), Around(inner.Rest));
    }

    private sealed class Aligned : Fragment
    {
        private readonly Fragment _inner;
        private readonly HAlign? _horizontal;
        private readonly VAlign? _vertical;

        public Aligned(Fragment inner, HAlign? horizontal, VAlign? vertical) : base(inner.Width, inner.Height)
            => (_inner, _horizontal, _vertical) = (inner, horizontal, vertical);

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
        {
            float w = _horizontal is null ? width : Math.Min(_inner.Width, width);
            float h = _vertical is null ? height : Math.Min(_inner.Height, height);
            float dx = _horizontal switch { HAlign.Right => width - w, HAlign.Center => (width - w) / 2, _ => 0 };
            float dy = _vertical switch { VAlign.Bottom => height - h, VAlign.Middle => (height - h) / 2, _ => 0 };
            _inner.Draw(canvas, x + dx, y + dy, w, h);
        }
    }
}

/// <summary>Width, Height or MaxHeight. A fixed or maximal height cuts what does not fit into it.</summary>
internal sealed class SizeElement : Decorator
{
    public float? Width { get; init; }
    public float? Height { get; init; }
    public float? MaxHeight { get; init; }

    public override Layout Layout(Env env, float width, float height)
    {
        float w = Width is { } fixedWidth ? Math.Min(fixedWidth, width) : width;
        if (Height is { } fixedHeight)
        {
            if (fixedHeight > height + Epsilon)
                return Engine.Layout.NoRoom(this);
            var inner = Inner.Layout(env, w, fixedHeight);
            return Engine.Layout.Whole(new Sized(inner.Done ?? new EmptyFragment(), Width is null ? null : w, fixedHeight, null));
        }
        if (MaxHeight is { } max)
        {
            bool limitedByMax = max <= height;
            var inner = Inner.Layout(env, w, Math.Min(max, height));
            if (inner.Done is null)
                return limitedByMax ? Engine.Layout.Whole(new EmptyFragment()) : Engine.Layout.NoRoom(this);
            return new(new Sized(inner.Done, Width is null ? null : w, null, max), limitedByMax ? null : Around(inner.Rest));
        }
        var content = Inner.Layout(env, w, height);
        return content.Done is null
            ? Engine.Layout.NoRoom(this)
            : new(new Sized(content.Done, w, null, null), Around(content.Rest));
    }

    private sealed class Sized : Fragment
    {
        private readonly Fragment _inner;
        private readonly float? _width, _height, _maxHeight;

        public Sized(Fragment inner, float? width, float? height, float? maxHeight)
            : base(width ?? inner.Width, height ?? Math.Min(inner.Height, maxHeight ?? float.MaxValue))
            => (_inner, _width, _height, _maxHeight) = (inner, width, height, maxHeight);

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
            => _inner.Draw(canvas, x, y, _width is { } w ? Math.Min(w, width) : width,
                _height ?? (_maxHeight is { } max ? Math.Min(max, height) : height));
    }
}
