namespace Database.Exceptions;

/// <summary>A table already holds a column of that name.</summary>
public sealed class DuplicateColumnException : Exception
{
    public string ColumnName { get; }
    public string TableName { get; }
    /// <summary>Error code handed on to the application's messages.</summary>
    public int Priority { get; } = 1000;

    public DuplicateColumnException(string columnName, string tableName)
        : base($"Column '{columnName}' already exists in table '{tableName}'")
    {
        ColumnName = columnName;
        TableName = tableName;
    }
}
