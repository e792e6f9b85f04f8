/*
 * Limits a text column to 16 characters by checking each value's text length before the shared
 * text writer stores it. All other reading and writing goes through the variable-length text
 * reader and writer of StringColumnHandler.
 */
using Database.IO.Reader;
using Database.IO.Writer;
using Database.Sets;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>
/// Text column for short codes of at most 16 characters; a longer text is refused with a
/// WriteException.
/// </summary>
public sealed class Str16ColumnHandler : StringColumnHandler
{
    public const int MaxLength = 16;

    public Str16ColumnHandler(string name, BaseIndexSet indexSet, DataSet? dataSet = null) : base(name, indexSet, dataSet)
    {
    }

    public Str16ColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
    }

    public override void StartReading()
    {
        if (DataSet == null) throw new NullReferenceException("Column has no attatched DataSet");
        if (Reader != null) throw new IOException($"Column {Name} is already reading");
        // Uses a fixed buffer of 10000 whatever the order of the index set, and tells the reader
        // when the set is unsorted.
        Reader = new VariableStringReader(DataSet.GetDataLocation(ParentTable.Database), 10000, !IndexSet.IsSorted);
        currentIndex = 0;
        ValueCount = Reader.Count();
    }

    public override string StartWriting(int buffersize = 10000)
    {
        string dpath = Path.Combine(ParentTable.DataPath, ID.ToString());
        if (Writer != null) throw new IOException($"Column {Name} is already writing");
        Writer = new VariableStringWriter(dpath, buffersize);
        return dpath;
    }

    public override void WriteValue(object? value)
    {
        // Length is measured in characters on ToString(), and null and DBNull pass. A text equal
        // to NULL_VALUE reaches this method as DBNull through the base WriteValue(string), so it
        // is never refused.
        if (value != null && value != DBNull.Value && value.ToString()!.Length > MaxLength)
            throw new Exceptions.WriteException(value, this, Writer.Count(), new ArgumentException($"Text longer than {MaxLength} characters"));
        base.WriteValue(value);
    }

    /// <summary>
    /// Copies keep NULL_VALUE so the same marker text still reads back as null.
    /// </summary>
    public override BaseColumnHandler FromIndexSet(IndexSet set) => new Str16ColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false, NULL_VALUE = NULL_VALUE };

    public override BaseColumnHandler Clone() => new Str16ColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false, NULL_VALUE = NULL_VALUE };

    internal override BaseColumnHandler CloneWithoutIndex() => new Str16ColumnHandler(Name, null!, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false, NULL_VALUE = NULL_VALUE };
}
