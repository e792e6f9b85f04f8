namespace Database.Sets;

/// <summary>
/// Maps a row position of a column to the position of its value in the data file. -1 stands for a
/// row without a stored value.
/// </summary>
public abstract class BaseIndexSet
{
    /// <summary>True when the mapped positions never go backwards, so a reader can stream.</summary>
    public abstract bool IsSorted { get; }

    /// <summary>True when the positions are held in memory (a view); false for the identity set.</summary>
    public abstract bool IsLoaded { get; }

    public abstract int IndexAt(int position);

    /// <summary>Called when a column stops reading through this set.</summary>
    public virtual void Finish()
    {
    }

    public abstract BaseIndexSet Clone();
}
