/*
 * Reads and writes a text column through cached variable-length string reader and writer objects,
 * mapping row positions through the column's IndexSet to stored positions. StartReading or
 * StartWriting must run before GetValueAt or WriteValue, and each throws if its reader or writer
 * is already open. While writing, each value also feeds the column's running sort key size
 * figures.
 */
using Database.IO.Reader;
using Database.IO.Writer;
using Database.Sets;
using System;
using System.IO;
using System.Xml.Linq;

namespace Database.Columns;

public sealed class CachedStrVariableColumnHandler : StringColumnHandler
{
    public CachedStrVariableColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
    }
    public CachedStrVariableColumnHandler(string name, BaseIndexSet indexSet, DataSet? dataSet = null) : base(name, indexSet, dataSet)
    {
    }

    public override bool BulkRebase() => false;
    /// <summary>
    /// An unsorted index set reads with a buffer of only 100 values and passes true as the reader's
    /// last argument. A sorted one uses 10000 times the buffer multiplier, so a multiplier of 2
    /// gives 20000.
    /// </summary>
    public override void StartReading()
    {
        if (DataSet == null)
        {
            throw new NullReferenceException("Column has no attatched DataSet");
        }
        if (Reader != null)
        {
            throw new IOException("Column " + Name + " is already reading");
        }
        int buffersize = (int)(10000 * GetBufferSizeMulti());
        if (!IndexSet.IsSorted) { buffersize = 100; }
        Reader = new CachedVariableStringReader(DataSet.GetDataLocation(ParentTable.Database), buffersize, !IndexSet.IsSorted);
        currentIndex = 0;
        ValueCount = Reader.Count();
    }
    public override string StartWriting(int buffersize = 10000)
    {
        string path = Path.Combine(ParentTable.DataPath, ID.ToString());
        if (Writer != null)
        {
            throw new IOException("Column " + Name + " is already writing");
        }
        Writer = new CachedVariableStringWriter(path, buffersize);
        return path;
    }

    public override object GetValueAt(int index)
    {
        // currentIndex is left one past the requested row, so the next position follows it.
        currentIndex = index + 1;
        int referencedIndex = IndexSet.IndexAt(index);
        // -1 means the row has no stored value, so it reads as null.
        if (referencedIndex == -1)
        {
            return DBNull.Value;
        }
        string? result = Reader.ReadAt(referencedIndex);
        if (result == null)
            return DBNull.Value;

        return result;
    }
    public override void WriteValue(object? value)
    {
        // Null and DBNull are both stored as a null string, which GetValueAt turns back into
        // DBNull.
        if (value == null || value == DBNull.Value)
        {
            Writer.Write(null!);
            return;
        }
        string text = value.ToString()!;

        // Only the first SliceLength characters count when a slice is set and the text is longer,
        // so with SliceLength 20 a 50-character text is measured on 20 characters. SortKeyLength
        // keeps the largest length seen and SumByteSize the running total.
        int sortKeyLength = 0;
        if (SliceLength > 0 && text.Length > SliceLength)
            sortKeyLength = ParentTable.Database.CompareInfo.GetSortKeyLength(text.AsSpan(0, SliceLength), ParentTable.Database.TextCompareOptions);
        else sortKeyLength = ParentTable.Database.CompareInfo.GetSortKeyLength(text.AsSpan(), ParentTable.Database.TextCompareOptions);

        SortKeyLength = Math.Max(sortKeyLength, SortKeyLength);
        SumByteSize += sortKeyLength;
        Writer.Write(text);
    }

    public override BaseColumnHandler FromIndexSet(IndexSet set)
    {
        // Unlike Clone, ValueCount is not copied here; StartReading sets it from the reader.
        return new CachedStrVariableColumnHandler(Name, set, DataSet.Clone())
        {
            IsOriginal = false,
            NULL_VALUE = NULL_VALUE
        };
    }
    public override BaseColumnHandler Clone() => new CachedStrVariableColumnHandler(Name, IndexSet.Clone(), DataSet.Clone())
    {
        ValueCount = ValueCount,
        IsOriginal = false,
        NULL_VALUE = NULL_VALUE
    };
    internal override BaseColumnHandler CloneWithoutIndex() => new CachedStrVariableColumnHandler(Name, null!, DataSet.Clone())
    {
        ValueCount = ValueCount,
        IsOriginal = false,
        NULL_VALUE = NULL_VALUE
    };
}
