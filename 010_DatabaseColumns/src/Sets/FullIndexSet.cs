namespace Database.Sets;

/// <summary>
/// The identity set: row n is value n. One instance per database (DatabaseHandler.FULL_INDEX), so
/// columns that read their whole file share it.
/// </summary>
public sealed class FullIndexSet : BaseIndexSet
{
    public override bool IsSorted => true;
    public override bool IsLoaded => false;

    public override int IndexAt(int position) => position;

    /// <summary>The identity holds nothing, so its clone is itself.</summary>
    public override BaseIndexSet Clone() => this;
}
