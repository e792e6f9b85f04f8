namespace Database.Sets;

/// <summary>
/// Row positions of a table chosen by a caller (for example the rows a filter kept). Applied to a
/// table with TableHandler.ApplyPositionSet.
/// </summary>
public sealed class PositionSet : IndexSet
{
    public DatabaseHandler Database { get; }

    public PositionSet(DatabaseHandler database)
    {
        Database = database;
    }
}
