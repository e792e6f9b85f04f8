using Database.Columns;

namespace Database;

/// <summary>
/// Reads several columns of a table in lockstep, one row (object[] in column order) at a time. A
/// column shorter than the others gives DBNull for the missing rows.
/// </summary>
public sealed class ColumnConnector
{
    private readonly List<BaseColumnHandler> _columns;

    public IReadOnlyList<BaseColumnHandler> Columns => _columns;
    /// <summary>Row returned by the next GetNextRow.</summary>
    public int CurrentIndex { get; private set; }

    /// <summary>Rows of the longest column.</summary>
    public int Count() => _columns.Count == 0 ? 0 : _columns.Max(c => c.Count());

    internal ColumnConnector(List<BaseColumnHandler> columns)
    {
        _columns = columns;
    }

    /// <summary>Starts every column; if one fails, those already started are finished again.</summary>
    public void StartReading()
    {
        List<BaseColumnHandler> started = [];
        try
        {
            foreach (BaseColumnHandler column in _columns)
            {
                column.StartReading();
                started.Add(column);
            }
        }
        catch
        {
            foreach (BaseColumnHandler column in started)
                column.FinishReading();
            throw;
        }
        CurrentIndex = 0;
    }

    /// <summary>The next row, or null after the last one.</summary>
    public object[]? GetNextRow() => CurrentIndex < Count() ? GetRowAt(CurrentIndex) : null;

    public object[] GetRowAt(int index)
    {
        object[] row = new object[_columns.Count];
        for (int c = 0; c < _columns.Count; c++)
            row[c] = index < _columns[c].Count() ? _columns[c].GetValueAt(index) : DBNull.Value;
        CurrentIndex = index + 1;
        return row;
    }

    public void FinishReading()
    {
        foreach (BaseColumnHandler column in _columns)
            column.FinishReading();
    }
}
