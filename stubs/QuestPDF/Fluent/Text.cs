// Stands in for QuestPDF.Fluent's text builders: TextDescriptor (Span, CurrentPageNumber, TotalPages),
// TextSpanDescriptor, TextBlockDescriptor (what Text(string) returns), TextPageNumberDescriptor, and the style calls
// the API's PDF files make on them (FontSize, FontColor, SemiBold, Bold, Italic, Style).
using QuestPDF.Engine;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>The spans of a text block, given through Text(t => ...).</summary>
public sealed class TextDescriptor
{
    internal TextDescriptor()
    {
    }

    internal List<TextSpanDescriptor> Spans { get; } = new();

    public TextSpanDescriptor Span(string? text) => Add(new TextSpanDescriptor(SpanKind.Text, text ?? ""));

    /// <summary>The number of the page the span lands on.</summary>
    public TextPageNumberDescriptor CurrentPageNumber() => Add(new TextPageNumberDescriptor(SpanKind.PageNumber));

    /// <summary>The number of pages of the whole document.</summary>
    public TextPageNumberDescriptor TotalPages() => Add(new TextPageNumberDescriptor(SpanKind.TotalPages));

    private T Add<T>(T span) where T : TextSpanDescriptor
    {
        Spans.Add(span);
        return span;
    }
}

/// <summary>A run of text with one style.</summary>
public class TextSpanDescriptor
{
    internal TextSpanDescriptor(SpanKind kind, string text)
    {
        Kind = kind;
        Text = text;
    }

    internal SpanKind Kind { get; }
    internal string Text { get; }
    internal TextStyle SpanStyle { get; set; } = TextStyle.Default;
}

/// <summary>The one span of Text(string); styling it styles the block.</summary>
public sealed class TextBlockDescriptor : TextSpanDescriptor
{
    internal TextBlockDescriptor(string text) : base(SpanKind.Text, text)
    {
    }
}

public sealed class TextPageNumberDescriptor : TextSpanDescriptor
{
    internal TextPageNumberDescriptor(SpanKind kind) : base(kind, "")
    {
    }
}

public static class TextSpanDescriptorExtensions
{
    public static T FontSize<T>(this T span, float value) where T : TextSpanDescriptor
        => Restyle(span, s => s.FontSize(value));

    public static T FontColor<T>(this T span, string color) where T : TextSpanDescriptor
        => Restyle(span, s => s.FontColor(color));

    public static T SemiBold<T>(this T span) where T : TextSpanDescriptor
        => Restyle(span, s => s.SemiBold());

    public static T Bold<T>(this T span) where T : TextSpanDescriptor
        => Restyle(span, s => s.Bold());

    public static T Italic<T>(this T span) where T : TextSpanDescriptor
        => Restyle(span, s => s.Italic());

    /// <summary>The given style's set properties over the span's own.</summary>
    public static T Style<T>(this T span, TextStyle style) where T : TextSpanDescriptor
        => Restyle(span, s => style.Over(s));

    private static T Restyle<T>(T span, Func<TextStyle, TextStyle> change) where T : TextSpanDescriptor
    {
        span.SpanStyle = change(span.SpanStyle);
        return span;
    }
}
