// Part of the QuestPDF stand-in: text. Spans get their style over the page's default, are cut into words and
// spaces, each word into runs of one font (a glyph the main font lacks is taken from the fallback font), and the
// words are set into lines that wrap at spaces (inside a word only when the word alone is too wide). A text block
// splits between lines at the page bottom; the page number and page count are filled in at layout.
using System.Globalization;
using PdfSharp.Drawing;
using QuestPDF.Fluent;

namespace QuestPDF.Engine;

internal sealed class TextElement : Element
{
    private readonly IReadOnlyList<TextSpanDescriptor> _spans;
    private readonly TextPosition _start;

    public TextElement(IReadOnlyList<TextSpanDescriptor> spans) : this(spans, default)
    {
    }

    private TextElement(IReadOnlyList<TextSpanDescriptor> spans, TextPosition start) => (_spans, _start) = (spans, start);

    public override Layout Layout(Env env, float width, float height)
    {
        var lines = new LineBreaker(env, width).Break(Atoms(env));
        int count = 0;
        float used = 0;
        while (count < lines.Count && used + lines[count].Height <= height + Epsilon)
            used += lines[count++].Height;
        if (count == 0)
            return Engine.Layout.NoRoom(this);
        var fragment = new TextFragment(lines.Take(count).ToList(), env.TextAlign);
        return new(fragment, count < lines.Count ? new TextElement(_spans, lines[count].Start) : null);
    }

    /// <summary>The text from <see cref="_start"/> on, as words (one font each), spaces and line breaks.</summary>
    private IEnumerable<Atom> Atoms(Env env)
    {
        var fonts = env.Context.Fonts;
        for (int s = _start.Span; s < _spans.Count; s++)
        {
            var span = _spans[s];
            var style = span.SpanStyle.Over(env.Style);
            var face = fonts.Face(style);
            var color = Canvas.ParseColor(style.Color ?? Helpers.Colors.Black);
            string text = span.Kind switch
            {
                SpanKind.PageNumber => env.Page.ToString(CultureInfo.InvariantCulture),
                SpanKind.TotalPages => env.TotalPages.ToString(CultureInfo.InvariantCulture),
                _ => span.Text,
            };
            int i = s == _start.Span ? Math.Min(_start.Offset, text.Length) : 0;
            yield return Atom.Begin(s, i, face);
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '\n')
                {
                    yield return new Atom(AtomKind.Break, s, i, i + 1, "", face, color, 0);
                    i++;
                }
                else if (c is '\r')
                {
                    i++;
                }
                else if (c is ' ' or '\t')
                {
                    int end = i;
                    while (end < text.Length && text[end] is ' ' or '\t')
                        end++;
                    yield return new Atom(AtomKind.Space, s, i, end, new string(' ', end - i), face, color,
                        (end - i) * fonts.Width(face, " "));
                    i = end;
                }
                else
                {
                    // a word: runs of the same font up to the next space or line break
                    int end = i;
                    var runFace = fonts.For(face, text, i);
                    while (end < text.Length && text[end] is not (' ' or '\t' or '\n' or '\r')
                           && fonts.For(face, text, end) == runFace)
                        end += char.IsSurrogatePair(text, end) ? 2 : 1;
                    string run = text[i..end];
                    yield return new Atom(AtomKind.Word, s, i, end, run, runFace, color, fonts.Width(runFace, run));
                    i = end;
                }
            }
        }
    }
}

internal readonly record struct TextPosition(int Span, int Offset);

internal enum AtomKind { Begin, Word, Space, Break }

/// <summary>A piece of text in one font: a word run, a run of spaces or a line break. Begin marks where a span
/// starts (its font sets the height of an empty line).</summary>
internal sealed record Atom(AtomKind Kind, int Span, int Start, int End, string Text, FontFace Face, XColor Color, float Width)
{
    public static Atom Begin(int span, int offset, FontFace face)
        => new(AtomKind.Begin, span, offset, offset, "", face, default, 0);
}

internal sealed class TextLine
{
    private readonly FontFace _face;
    private float _ascent, _descent;

    /// <param name="face">The font whose height an empty line has.</param>
    public TextLine(TextPosition start, FontFace face) => (Start, _face) = (start, face);

    public TextPosition Start { get; }
    public List<(Atom Atom, float X)> Words { get; } = new();
    public float Width { get; private set; }
    public bool IsEmpty => Words.Count == 0;
    public float Ascent => IsEmpty ? _face.Ascent : _ascent;
    public float Height => IsEmpty ? _face.Ascent + _face.Descent : _ascent + _descent;

    /// <summary>Adds a word run (drawn) or spaces (only advancing).</summary>
    public void Add(Atom atom, bool draw = true)
    {
        if (draw)
        {
            Words.Add((atom, Width));
            _ascent = Math.Max(_ascent, atom.Face.Ascent);
            _descent = Math.Max(_descent, atom.Face.Descent);
        }
        Width += atom.Width;
    }
}

/// <summary>Sets atoms into lines of at most the given width.</summary>
internal sealed class LineBreaker
{
    private readonly Env _env;
    private readonly float _width;
    private readonly List<TextLine> _lines = new();
    private TextLine? _line;
    private FontFace? _face;

    public LineBreaker(Env env, float width) => (_env, _width) = (env, width);

    public List<TextLine> Break(IEnumerable<Atom> atoms)
    {
        var spaces = new List<Atom>();
        var word = new List<Atom>();
        bool wrapped = false;
        foreach (var atom in atoms)
        {
            if (atom.Kind == AtomKind.Word)
            {
                word.Add(atom);
                continue;
            }
            FlushWord();
            switch (atom.Kind)
            {
                case AtomKind.Begin:
                    _face = atom.Face;
                    _line ??= new TextLine(new TextPosition(atom.Span, atom.Start), atom.Face);
                    break;
                case AtomKind.Space:
                    spaces.Add(atom);
                    break;
                case AtomKind.Break:
                    EndLine();
                    _line = new TextLine(new TextPosition(atom.Span, atom.End), _face!);
                    spaces.Clear();
                    wrapped = false;
                    break;
            }
        }
        FlushWord();
        if (_line is not null && (!_line.IsEmpty || _lines.Count == 0))
            EndLine();
        return _lines;

        void FlushWord()
        {
            if (word.Count == 0)
                return;
            wrapped = PlaceWord(word, spaces, wrapped);
            word.Clear();
            spaces.Clear();
        }
    }

    /// <summary>Puts a word (one or more runs) on the line, after the spaces before it; returns whether the line wrapped.</summary>
    private bool PlaceWord(List<Atom> word, List<Atom> spaces, bool wrapped)
    {
        var line = _line!;
        float wordWidth = word.Sum(a => a.Width);
        float spaceWidth = spaces.Sum(a => a.Width);
        bool atLineStart = line.IsEmpty;
        if (!atLineStart && line.Width + spaceWidth + wordWidth > _width + Element.Epsilon)
        {
            EndLine();
            line = _line = new TextLine(new TextPosition(word[0].Span, word[0].Start), word[0].Face);
            atLineStart = true;
            wrapped = true;
        }
        if (!(atLineStart && wrapped))
        {
            // spaces at the start of the text or after a line break are kept, those at a wrap are not
            foreach (var space in spaces)
                line.Add(space, draw: false);
        }
        if (line.Width + wordWidth <= _width + Element.Epsilon)
        {
            foreach (var run in word)
                line.Add(run);
            return wrapped;
        }
        // the word alone is wider than the line: cut it between characters
        var fonts = _env.Context.Fonts;
        foreach (var run in word)
        {
            int from = run.Start, i = 0;
            while (i < run.Text.Length)
            {
                int next = i + (char.IsSurrogatePair(run.Text, i) ? 2 : 1);
                float w = fonts.Width(run.Face, run.Text[(from - run.Start)..next]);
                if (line.Width + w > _width + Element.Epsilon && (from - run.Start < i || !line.IsEmpty))
                {
                    if (from - run.Start < i)
                        line.Add(Piece(run, from, run.Start + i));
                    EndLine();
                    line = _line = new TextLine(new TextPosition(run.Span, run.Start + i), run.Face);
                    from = run.Start + i;
                    wrapped = true;
                    continue;
                }
                i = next;
            }
            if (from < run.End)
                line.Add(Piece(run, from, run.End));
        }
        return wrapped;

        Atom Piece(Atom run, int start, int end)
        {
            string text = run.Text[(start - run.Start)..(end - run.Start)];
            return run with { Start = start, End = end, Text = text, Width = fonts.Width(run.Face, text) };
        }
    }

    private void EndLine()
    {
        if (_line is not null)
            _lines.Add(_line);
        _line = null;
    }
}

internal sealed class TextFragment : Fragment
{
    private readonly List<TextLine> _lines;
    private readonly HAlign _align;

    public TextFragment(List<TextLine> lines, HAlign align)
        : base(lines.Max(l => l.Width), lines.Sum(l => l.Height)) => (_lines, _align) = (lines, align);

    public override void Draw(Canvas canvas, float x, float y, float width, float height)
    {
        float top = y;
        foreach (var line in _lines)
        {
            float left = x + _align switch
            {
                HAlign.Right => width - line.Width,
                HAlign.Center => (width - line.Width) / 2,
                _ => 0,
            };
            foreach (var (atom, offset) in line.Words)
                canvas.Text(atom.Text, atom.Face.Font, atom.Color, left + offset, top + line.Ascent);
            top += line.Height;
        }
    }
}
