/*
 * Makes a column whose value at each position is that position itself, as a long, and takes its
 * row count from the parent table. Reading only sets a flag and counters, and every write attempt
 * throws NotSupportedException.
 */
using Database.Sets;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>
/// Computed column holding the row number (0-based) of each row of its table. It has no data file
/// and cannot be written.
/// </summary>
public sealed class IndexColumnHandler : BaseColumnHandler
{
    private bool _reading;

    public override Type DataType => typeof(long);
    public override bool IsReading => _reading;

    public IndexColumnHandler() : base("Index", null, null!)
    {
    }

    public IndexColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
    }

    /// <summary>The rows of the other columns of the table.</summary>
    public override int Count() => ParentTable?.RowCount ?? 0;

    /// <summary>
    /// Returns the requested position unchanged without any index set or file lookup, so index 5
    /// gives 5L. As in the stored columns, currentIndex is left one past it.
    /// </summary>
    public override object GetValueAt(int index)
    {
        currentIndex = index + 1;
        return (long)index;
    }

    public override void StartReading()
    {
        if (_reading)
            throw new IOException("Column " + Name + " is already reading");
        _reading = true;
        currentIndex = 0;
        // ValueCount follows the table's current row count, or is 0 when the column has no parent
        // table.
        ValueCount = Count();
    }

    public override void FinishReading() => _reading = false;

    public override string StartWriting(int buffersize = 1000) => throw new NotSupportedException("An index column is computed and cannot be written");

    public override string FinishWriting(bool useResultAsNewDataSet) => "";

    public override void WriteValue(object? value) => throw new NotSupportedException("An index column is computed and cannot be written");

    /// <summary>
    /// The given set is not used, and the copy keeps only the name and is marked as not original.
    /// </summary>
    public override BaseColumnHandler FromIndexSet(IndexSet set) => new IndexColumnHandler { Name = Name, IsOriginal = false };

    public override BaseColumnHandler Clone() => new IndexColumnHandler { Name = Name, IsOriginal = false };

    internal override BaseColumnHandler CloneWithoutIndex() => Clone();
}
