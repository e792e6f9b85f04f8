/*
 * Gives each test its own database in a fresh temp folder, with helpers that write values into a
 * new column and read them back. Fill calls StartWriting, WriteValue for each value and then
 * FinishWriting(true), in that order. ReadAll brackets its reads with StartReading and
 * FinishReading. Dispose unlocks the database file before it deletes the folder.
 */
using Database;
using Database.Columns;

namespace Database.Tests;

/// <summary>A database in a fresh folder under the temp directory, deleted afterwards.</summary>
public sealed class TestDatabase : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so each instance gets a folder of its
    /// own.
    /// </summary>
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "dbtests_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The database sits one level below Folder, so deleting Folder removes it too.
    /// </summary>
    public string Root => Path.Combine(Folder, "db");
    public DatabaseHandler Db { get; set; }

    public TestDatabase()
    {
        Db = new DatabaseHandler("openAnalyzerX", Root);
    }

    /// <summary>Creates a column of the handler type in table and writes the values into it.</summary>
    public static BaseColumnHandler Fill(TableHandler table, string name, Type handlerType, params object?[] values)
    {
        BaseColumnHandler column = table.CreateColumn(name, handlerType);
        column.StartWriting();
        foreach (object? value in values)
            column.WriteValue(value);
        column.FinishWriting(true);
        return column;
    }

    public static List<object> ReadAll(BaseColumnHandler column)
    {
        List<object> values = [];
        column.StartReading();
        try
        {
            // Values come back one GetNextValue per counted value; FinishReading runs even if a
            // read throws.
            for (int i = 0; i < column.Count(); i++)
                values.Add(column.GetNextValue());
        }
        finally
        {
            column.FinishReading();
        }
        return values;
    }

    public void Dispose()
    {
        // Unlocking comes first, because the folder delete below also removes the database file.
        Db.UnlockDatabaseFile();
        if (Directory.Exists(Folder))
            Directory.Delete(Folder, true);
    }
}
