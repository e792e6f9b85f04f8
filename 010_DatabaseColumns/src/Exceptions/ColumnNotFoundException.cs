namespace Database.Exceptions;

/// <summary>A table has no column of that name.</summary>
public sealed class ColumnNotFoundException : Exception
{
    public string ColumnName { get; }
    public string TableName { get; }
    /// <summary>Error code handed on to the application's messages.</summary>
    public int Priority { get; } = 1000;

    public ColumnNotFoundException(string columnName, string tableName)
        : base($"Column '{columnName}' does not exist in table '{tableName}'")
    {
        ColumnName = columnName;
        TableName = tableName;
    }
}
