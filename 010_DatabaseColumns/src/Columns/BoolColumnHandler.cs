/*
 * Stores a true/false column in a data file and reads it back through the column's index set.
 * StartReading and StartWriting each open one reader or writer, throw when one is already open,
 * and FinishReading or FinishWriting release it. Written values are turned into bool or null
 * first, and a failure names the value and its position.
 */
using Database.IO.Reader;
using Database.IO.Writer;
using Database.Sets;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>
/// True/false column. Text reads "true"/"false" (any case), "1"/"0", "yes"/"no"; empty text is
/// null. CalcStats counts the true and false values.
/// </summary>
public sealed class BoolColumnHandler : BaseColumnHandler
{
    public override Type DataType => typeof(bool);
    public override bool IsReading => Reader != null;

    private BoolReader Reader = null!;
    private BoolWriter Writer = null!;

    public BoolColumnHandler(string name, BaseIndexSet index, DataSet? data = null) : base(name, data, index)
    {
    }

    public BoolColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
    }

    public override object GetValueAt(int index)
    {
        // Set first so GetNextValue continues after this row; a row the index maps to -1 reads as
        // DBNull.
        currentIndex = index + 1;
        int referencedIndex = IndexSet.IndexAt(index);
        if (referencedIndex == -1)
            return DBNull.Value;
        bool? value = Reader.ReadAt(referencedIndex);
        return value.HasValue ? value.Value : DBNull.Value;
    }

    public override void StartReading()
    {
        if (DataSet == null)
            throw new NullReferenceException("Column has no attatched DataSet");
        if (Reader != null)
            throw new IOException("Column " + Name + " is already reading");
        // Sorted indexes get a buffer scaled by the table's column count: 10 columns give 10000,
        // 40 give 5000, and 400 give 1000 after the clamp. Unsorted ones read with 100.
        int buffersize = IndexSet.IsSorted ? (int)(10000 * GetBufferSizeMulti()) : 100;
        Reader = new BoolReader(DataSet.GetDataLocation(ParentTable.Database), buffersize, !IndexSet.IsSorted);
        currentIndex = 0;
        // Count() uses ValueCount for columns read through FULL_INDEX, so it is refreshed from the
        // file here.
        ValueCount = Reader.Count();
    }

    public override void FinishReading()
    {
        if (Reader != null)
        {
            Reader.Close();
            Reader = null!;
        }
        IndexSet.Finish();
    }

    public override string StartWriting(int buffersize = 1000)
    {
        string path = Path.Combine(ParentTable.DataPath, ID.ToString());
        if (Writer != null)
            throw new IOException("Column " + Name + " is already writing");
        Writer = new BoolWriter(path, buffersize);
        return path;
    }

    public override string FinishWriting(bool useResultAsNewDataSet)
    {
        if (Writer == null)
            return "";
        // Path and count are taken before Close releases the writer; with useResultAsNewDataSet
        // the column switches to the new file and FULL_INDEX.
        string datapath = UseWrittenFile(Writer.GetDataPath(), Writer.Count(), useResultAsNewDataSet);
        Writer.Close();
        Writer = null!;
        return datapath;
    }

    public override void WriteValue(object? value)
    {
        try
        {
            // " Yes " trims and lowers to "yes", giving true; "TRUE" goes to bool.Parse, and
            // "maybe" throws there. Numbers go through Convert.ToBoolean, so 0 is false and 2 is
            // true.
            Writer.Write(value switch
            {
                null => null,
                DBNull => null,
                bool b => b,
                string s when string.IsNullOrWhiteSpace(s) => null,
                string s => s.Trim().ToLowerInvariant() switch
                {
                    "1" or "yes" => true,
                    "0" or "no" => false,
                    string t => bool.Parse(t)
                },
                _ => Convert.ToBoolean(value)
            });
        }
        catch (Exception e)
        {
            // Wraps any conversion or write failure with the value and the count of values already
            // written.
            throw new Exceptions.WriteException(value, this, Writer.Count(), e);
        }
    }

    public override ColumnStatistics CalcStats()
    {
        int countTrue = 0, countFalse = 0;
        ColumnStatistics statistics = ScanStatistics(value =>
        {
            if ((bool)value) countTrue++;
            else countFalse++;
        }, out bool complete);
        // Kept only after a full pass, like the base scan's typed fields.
        if (complete)
        {
            statistics.CountTrue = countTrue;
            statistics.CountFalse = countFalse;
        }
        return statistics;
    }

    /// <summary>
    /// A view over the same data through the given index; ValueCount is not copied because Count()
    /// takes a view's size from its index set.
    /// </summary>
    public override BaseColumnHandler FromIndexSet(IndexSet set) => new BoolColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false };

    public override BaseColumnHandler Clone() => new BoolColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };

    internal override BaseColumnHandler CloneWithoutIndex() => new BoolColumnHandler(Name, null!, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };
}
