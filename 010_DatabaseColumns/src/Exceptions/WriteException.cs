using Database.Columns;

namespace Database.Exceptions;

/// <summary>A value that a column could not convert or store; Row is the number of values written before it.</summary>
public sealed class WriteException : Exception
{
    public object? Value { get; }
    public string ColumnName { get; }
    public int Row { get; }

    public WriteException(object? value, BaseColumnHandler column, int row, Exception innerException)
        : base($"Value '{value}' could not be written to column '{column.Name}' at row {row}: {innerException.Message}", innerException)
    {
        Value = value;
        ColumnName = column.Name;
        Row = row;
    }
}
