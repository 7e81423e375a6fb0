// Part of the QuestPDF stand-in: the layout of Column (items top to bottom, split between or inside items), Row
// (constant and relative widths, items stretched to the row's height) and Table (column definitions, ColumnSpan,
// rows split between pages with the header repeated on each page).
namespace QuestPDF.Engine;

internal sealed class ColumnElement : Element
{
    public List<Element> Items { get; } = new();
    public float Spacing { get; set; }

    public override Layout Layout(Env env, float width, float height)
    {
        var placed = new List<(Fragment Fragment, float Top)>();
        float bottom = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            float top = placed.Count == 0 ? 0 : bottom + Spacing;
            var item = top > height + Epsilon ? Engine.Layout.NoRoom(Items[i]) : Items[i].Layout(env, width, height - top);
            if (item.Done is null)
                return placed.Count == 0 ? Engine.Layout.NoRoom(this) : new(new Stack(placed, bottom), From(i, Items[i]));
            placed.Add((item.Done, top));
            bottom = top + item.Done.Height;
            if (item.Rest is not null)
                return new(new Stack(placed, bottom), From(i, item.Rest));
        }
        return Engine.Layout.Whole(new Stack(placed, bottom));
    }

    /// <summary>The column that is left: <paramref name="first"/> in place of item <paramref name="index"/>, then the items after it.</summary>
    private ColumnElement From(int index, Element first)
    {
        var rest = new ColumnElement { Spacing = Spacing };
        rest.Items.Add(first);
        rest.Items.AddRange(Items.Skip(index + 1));
        return rest;
    }

    private sealed class Stack : Fragment
    {
        private readonly List<(Fragment Fragment, float Top)> _items;

        public Stack(List<(Fragment Fragment, float Top)> items, float height)
            : base(items.Count == 0 ? 0 : items.Max(i => i.Fragment.Width), height) => _items = items;

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
        {
            foreach (var (fragment, top) in _items)
                fragment.Draw(canvas, x, y + top, width, fragment.Height);
        }
    }
}

internal sealed class RowElement : Element
{
    public List<(WidthSpec Width, Element Item)> Items { get; } = new();

    public override Layout Layout(Env env, float width, float height)
    {
        var widths = WidthSpec.Resolve(Items.Select(i => i.Width).ToList(), width);
        var cells = new List<(Fragment Fragment, float Left, float Width)>();
        var rests = new Element?[Items.Count];
        float left = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            var item = Items[i].Item.Layout(env, widths[i], height);
            if (item.Done is null)
                return Engine.Layout.NoRoom(this);
            cells.Add((item.Done, left, widths[i]));
            rests[i] = item.Rest;
            left += widths[i];
        }
        RowElement? rest = null;
        if (rests.Any(r => r is not null))
        {
            rest = new RowElement();
            for (int i = 0; i < Items.Count; i++)
                rest.Items.Add((Items[i].Width, rests[i] ?? new Slot()));
        }
        float natural = Items.Any(i => i.Width.Relative) ? width : left;
        return new(new Cells(cells, natural, cells.Count == 0 ? 0 : cells.Max(c => c.Fragment.Height)), rest);
    }

    /// <summary>Fragments side by side (or a table row), each drawn in its width and the full height.</summary>
    internal sealed class Cells : Fragment
    {
        private readonly List<(Fragment Fragment, float Left, float Width)> _cells;

        public Cells(List<(Fragment Fragment, float Left, float Width)> cells, float width, float height)
            : base(width, height) => _cells = cells;

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
        {
            foreach (var (fragment, left, w) in _cells)
                fragment.Draw(canvas, x + left, y, w, height);
        }
    }
}

internal sealed class TableElement : Element
{
    private readonly List<TableRow>? _headerRows, _bodyRows;

    public TableElement()
    {
    }

    private TableElement(TableElement table, List<TableRow> headerRows, List<TableRow> bodyRows)
    {
        Columns = table.Columns;
        _headerRows = headerRows;
        _bodyRows = bodyRows;
    }

    public List<WidthSpec> Columns { get; } = new();
    public List<CellSlot> HeaderCells { get; } = new();
    public List<CellSlot> Cells { get; } = new();

    public override Layout Layout(Env env, float width, float height)
    {
        // With no column definitions, this stub lays the table out as a single relative column,
        // whereas QuestPDF throws a DocumentComposeException that asks for ColumnsDefinition to be
        // called.
        var columns = Columns.Count > 0 ? Columns : new List<WidthSpec> { new(1, relative: true) };
        var widths = WidthSpec.Resolve(columns, width);
        var headerRows = _headerRows ?? Place(HeaderCells, columns.Count);
        var bodyRows = _bodyRows ?? Place(Cells, columns.Count);

        var rows = new List<(Fragment Row, float Top)>();
        float used = 0;
        foreach (var row in headerRows)
        {
            var (fragment, _) = LayoutRow(env, row, widths, Unbounded);
            rows.Add((fragment!, used));
            used += fragment!.Height;
        }
        if (used > height + Epsilon)
            return Engine.Layout.NoRoom(this);

        float natural = columns.Any(c => c.Relative) ? width : widths.Sum();
        for (int i = 0; i < bodyRows.Count; i++)
        {
            var (fragment, rest) = LayoutRow(env, bodyRows[i], widths, height - used);
            bool first = rows.Count == headerRows.Count;
            if (fragment is not null && (rest is null || first))
            {
                rows.Add((fragment, used));
                used += fragment.Height;
                if (rest is null)
                    continue;
                return new(new Rows(rows, natural, used), new TableElement(this, headerRows, [rest, .. bodyRows.Skip(i + 1)]));
            }
            if (first)
                return Engine.Layout.NoRoom(this);
            return new(new Rows(rows, natural, used), new TableElement(this, headerRows, bodyRows.Skip(i).ToList()));
        }
        return Engine.Layout.Whole(new Rows(rows, natural, used));
    }

    /// <summary>Cells into rows, left to right; a cell that does not fit into the row's remaining columns starts the next.</summary>
    private static List<TableRow> Place(List<CellSlot> cells, int columnCount)
    {
        var rows = new List<TableRow>();
        var current = new TableRow();
        int column = 0;
        foreach (var cell in cells)
        {
            int span = Math.Min(cell.Span, columnCount);
            if (column + span > columnCount)
            {
                rows.Add(current);
                current = new TableRow();
                column = 0;
            }
            current.Cells.Add((column, span, cell));
            column += span;
            if (column == columnCount)
            {
                rows.Add(current);
                current = new TableRow();
                column = 0;
            }
        }
        if (current.Cells.Count > 0)
            rows.Add(current);
        return rows;
    }

    /// <summary>A row's cells laid out in their column widths. The fragment is null when a cell has no room at all;
    /// the rest row holds what is left of the cells that did not fit whole.</summary>
    private static (Fragment? Fragment, TableRow? Remainder) LayoutRow(Env env, TableRow row, float[] widths, float height)
    {
        var cells = new List<(Fragment Fragment, float Left, float Width)>();
        var rest = new TableRow();
        bool split = false;
        foreach (var (column, span, content) in row.Cells)
        {
            float left = widths.Take(column).Sum();
            float width = widths.Skip(column).Take(span).Sum();
            var cell = content.Layout(env, width, height);
            if (cell.Done is null)
                return (null, null);
            cells.Add((cell.Done, left, width));
            rest.Cells.Add((column, span, cell.Rest ?? new Slot()));
            split |= cell.Rest is not null;
        }
        var fragment = new RowElement.Cells(cells, widths.Sum(), cells.Count == 0 ? 0 : cells.Max(c => c.Fragment.Height));
        return (fragment, split ? rest : null);
    }

    private sealed class TableRow
    {
        public List<(int Column, int Span, Element Content)> Cells { get; } = new();
    }

    private sealed class Rows : Fragment
    {
        private readonly List<(Fragment Row, float Top)> _rows;

        public Rows(List<(Fragment Row, float Top)> rows, float width, float height) : base(width, height) => _rows = rows;

        public override void Draw(Canvas canvas, float x, float y, float width, float height)
        {
            foreach (var (row, top) in _rows)
                row.Draw(canvas, x, y + top, width, row.Height);
        }
    }
}
