namespace Database.Sets;

/// <summary>
/// The data file of a column. The path is kept relative to the database root (table folder plus
/// file name), so a database copied to another place still finds its files.
/// </summary>
public sealed class DataSet
{
    public string RelativePath { get; }

    public DataSet(string relativePath)
    {
        RelativePath = relativePath;
    }

    public string GetDataLocation(DatabaseHandler database) => Path.Combine(database.RootDir, RelativePath);

    public DataSet Clone() => new(RelativePath);
}
