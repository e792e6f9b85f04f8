namespace TelraDor;

/// <summary>
/// A table's shape: its row count and its column count.
/// </summary>
public readonly record struct PrivebexTableShape(long RowCount, int ColumnCount);
