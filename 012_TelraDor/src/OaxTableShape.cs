namespace TelraDor;

/// <summary>
/// A table's shape: its row count and its column count.
/// </summary>
public readonly record struct OaxTableShape(long RowCount, int ColumnCount);
