/*
 * Stores a Guid column in a data file and reads it back through the column's index set, with
 * Guid.Empty standing for null in both directions. StartReading and StartWriting open one reader
 * or writer at a time, and FinishReading and FinishWriting release them. Written values are turned
 * into a Guid first; a failed conversion names the value and its position.
 */
using Database.IO.Reader;
using Database.IO.Writer;
using Database.Sets;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>Guid column. Guid.Empty is stored for null, so it reads back as null.</summary>
public sealed class GuidColumnHandler : BaseColumnHandler
{
    public override Type DataType => typeof(Guid);
    public override bool IsReading => Reader != null;

    private GuidReader Reader = null!;
    private GuidWriter Writer = null!;

    public GuidColumnHandler(string name, BaseIndexSet index, DataSet? data = null) : base(name, data, index)
    {
    }

    public GuidColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
    }

    public override object GetValueAt(int index)
    {
        // Set first so GetNextValue continues after this row; -1 from the index means the row has
        // no stored value.
        currentIndex = index + 1;
        int referencedIndex = IndexSet.IndexAt(index);
        if (referencedIndex == -1)
            return DBNull.Value;
        Guid value = Reader.ReadAt(referencedIndex);
        // A stored Guid.Empty, including one written on purpose, reads back as DBNull.
        return value == Guid.Empty ? DBNull.Value : value;
    }

    public override void StartReading()
    {
        if (DataSet == null)
            throw new NullReferenceException("Column has no attatched DataSet");
        if (Reader != null)
            throw new IOException("Column " + Name + " is already reading");
        // Sorted indexes read with a buffer size of 10000, shrinking once the table has more than
        // 20 columns; unsorted ones use 100.
        int buffersize = IndexSet.IsSorted ? (int)(10000 * GetBufferSizeMulti()) : 100;
        Reader = new GuidReader(DataSet.GetDataLocation(ParentTable.Database), buffersize, !IndexSet.IsSorted);
        currentIndex = 0;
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
        Writer = new GuidWriter(path, buffersize);
        return path;
    }

    public override string FinishWriting(bool useResultAsNewDataSet)
    {
        if (Writer == null)
            return "";
        // Path and count are read before Close; with useResultAsNewDataSet the column then reads
        // the new file through FULL_INDEX.
        string datapath = UseWrittenFile(Writer.GetDataPath(), Writer.Count(), useResultAsNewDataSet);
        Writer.Close();
        Writer = null!;
        return datapath;
    }

    public override void WriteValue(object? value)
    {
        try
        {
            // null, DBNull and blank text become Guid.Empty; other non-Guid values are parsed from
            // their ToString, so text that is no Guid throws into the catch.
            Writer.Write(value switch
            {
                null or DBNull => Guid.Empty,
                Guid g => g,
                string s when string.IsNullOrWhiteSpace(s) => Guid.Empty,
                _ => Guid.Parse(value.ToString()!)
            });
        }
        catch (Exception e)
        {
            throw new Exceptions.WriteException(value, this, Writer.Count(), e);
        }
    }

    public override BaseColumnHandler FromIndexSet(IndexSet set) => new GuidColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false };

    /// <summary>
    /// Unlike FromIndexSet, this keeps the stored-value count and clones the index set too.
    /// </summary>
    public override BaseColumnHandler Clone() => new GuidColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };

    internal override BaseColumnHandler CloneWithoutIndex() => new GuidColumnHandler(Name, null!, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };
}
