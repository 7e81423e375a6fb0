// Stands in for QuestPDF.Fluent's ColumnDescriptor, RowDescriptor, TableDescriptor, TableColumnsDefinitionDescriptor
// and TableCellDescriptor: the builders that Column(...), Row(...) and Table(...) hand to the API's PDF files.
using QuestPDF.Engine;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>Items stacked top to bottom.</summary>
public sealed class ColumnDescriptor
{
    internal ColumnDescriptor()
    {
    }

    internal ColumnElement Column { get; } = new();

    public IContainer Item()
    {
        var slot = new Slot();
        Column.Items.Add(slot);
        return slot;
    }

    public void Spacing(float value) => Column.Spacing = value;
}

/// <summary>Items side by side: fixed widths first, the rest shared by weight.</summary>
public sealed class RowDescriptor
{
    internal RowDescriptor()
    {
    }

    internal RowElement Row { get; } = new();

    public IContainer RelativeItem(float size = 1) => Add(new WidthSpec(size, relative: true));

    public IContainer ConstantItem(float size) => Add(new WidthSpec(size, relative: false));

    private Slot Add(WidthSpec width)
    {
        var slot = new Slot();
        Row.Items.Add((width, slot));
        return slot;
    }
}

public sealed class TableDescriptor
{
    internal TableDescriptor()
    {
    }

    internal TableElement Table { get; } = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
        => handler(new TableColumnsDefinitionDescriptor(Table.Columns));

    /// <summary>Header cells, repeated on every page the table runs onto.</summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Table.HeaderCells));

    /// <summary>The next cell, filling the rows left to right.</summary>
    public ITableCellContainer Cell()
    {
        var cell = new CellSlot();
        Table.Cells.Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly List<WidthSpec> _columns;

    internal TableColumnsDefinitionDescriptor(List<WidthSpec> columns) => _columns = columns;

    public void ConstantColumn(float width) => _columns.Add(new WidthSpec(width, relative: false));

    public void RelativeColumn(float size = 1) => _columns.Add(new WidthSpec(size, relative: true));
}

public sealed class TableCellDescriptor
{
    private readonly List<CellSlot> _cells;

    internal TableCellDescriptor(List<CellSlot> cells) => _cells = cells;

    public ITableCellContainer Cell()
    {
        var cell = new CellSlot();
        _cells.Add(cell);
        return cell;
    }
}
