/*
 * Stores a date column as DateTime values, with DateTime.MinValue standing for null on disk and
 * turned back into DBNull when read. WriteValue accepts DateTime objects, Excel serial numbers,
 * text bound to DataFormat, or text parsed by culture. GetValueAt returns values after mapping row
 * positions through the IndexSet. CalcStats makes one full read pass for minimum, maximum, null
 * count and distinct value counts. GetSortBytes builds fixed 8-byte keys whose byte order matches
 * date order, reversed for descending sorts.
 */
using Database.IO.Reader;
using Database.IO.Writer;
using Database.Sets;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Database.Columns;
public class DateColumnHandler : BaseColumnHandler
{
    public override Type DataType => typeof(DateTime);
    public override bool IsReading => Reader != null;

    protected DateReader Reader = null!;
    protected DateWriter Writer = null!;
    private CultureInfo useCulture = CultureInfo.CurrentCulture;

    /// <summary>
    /// A stored DateTime.MinValue always reads back as DBNull, so that date itself cannot be kept
    /// as a value.
    /// </summary>
    protected static readonly DateTime NULL_VALUE = DateTime.MinValue;

    public DateColumnHandler(string name, BaseIndexSet index, DataSet? data = null) : base(name, data, index)
    {
    }
    public DateColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
    }

    public void SetCulture(CultureInfo cult) => useCulture = cult;

    public override object GetValueAt(int index)
    {
        currentIndex = index + 1;
        int referencedIndex = IndexSet.IndexAt(index);
        if (referencedIndex == -1)
        {
            return DBNull.Value;
        }

        DateTime dateTime = Reader.ReadAt(referencedIndex);
        if (dateTime == NULL_VALUE)
        {
            return DBNull.Value;
        }
        return dateTime;
    }

    public override string GetValueAt(int index, string formatString)
    {
        object value = GetValueAt(index);
        if (value is DateTime dt)
        {
            return dt.ToString(formatString);
        }
        return "";
    }
    /// <summary>
    /// Returns the same as GetValueAt(int): the stored date including its time part, or DBNull for
    /// a missing row or the null sentinel.
    /// </summary>
    public object GetFullValueAt(int index)
    {
        currentIndex = index + 1;
        int referencedIndex = IndexSet.IndexAt(index);
        if (referencedIndex == -1)
        {
            return DBNull.Value;
        }

        DateTime dateTime = Reader.ReadAt(referencedIndex);
        if (dateTime == NULL_VALUE)
        {
            return DBNull.Value;
        }
        return dateTime;
    }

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
        // An unsorted index set reads with a 100-value buffer and true as the reader's last
        // argument. A sorted one uses 10000 times the buffer multiplier.
        int buffersize = (int)(10000 * GetBufferSizeMulti());
        if (!IndexSet.IsSorted) { buffersize = 100; }
        Reader = new DateReader(DataSet.GetDataLocation(ParentTable.Database), buffersize, !IndexSet.IsSorted);
        currentIndex = 0;
        ValueCount = Reader.Count();
    }
    /// <summary>
    /// The reader is closed before IndexSet.Finish. With no reader open, the index set is still
    /// finished.
    /// </summary>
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
        {
            throw new IOException("Column " + Name + " is already writing");
        }
        Writer = new DateWriter(path, buffersize);
        return path;
    }

    /// <summary>
    /// With useResultAsNewDataSet, the column switches to the new file, stored as a path relative
    /// to the table folder, and to the database's full index. ValueCount is read from the writer
    /// before Close. Returns the absolute data path, or an empty string when nothing was being
    /// written.
    /// </summary>
    public override string FinishWriting(bool useResultAsNewDataSet)
    {
        if (Writer != null)
        {
            string datapath = Writer.GetDataPath();
            string relpath = Path.Combine(ParentTable.ID.ToString(), Path.GetFileName(datapath));
            if (useResultAsNewDataSet)
            {
                DataSet = new DataSet(relpath);
                IndexSet = ParentTable.Database.FULL_INDEX;
                ValueCount = Writer.Count();
            }
            Writer.Close();
            Writer = null!;
            return datapath;
        }

        return "";
    }

    public override void WriteValue(object? value)
    {
        try
        {
            // Null and DBNull become DateTime.MinValue, which then takes the DateTime branch
            // below.
            if (value == null || value.Equals(DBNull.Value))
            {
                value = NULL_VALUE;
            }
            if (value is not DateTime)
            {
                if (!string.IsNullOrWhiteSpace(DataFormat))
                {
                    // A whole number n maps to 1 January 1900 plus n - 2 days, so 2 gives 1
                    // January 1900 and 33 gives 1 February 1900. A decimal keeps its fraction as
                    // part of a day, so 2.5 gives noon on 1 January 1900. Any other value type
                    // falls through to the ParseExact call below.
                    if (DataFormat == "Excel")
                    {
                        if (value is long long_value)
                        {
                            Writer.Write(new DateTime(1900, 1, 1).AddDays(long_value - 2));
                            return;
                        }
                        else if (value is decimal decimal_value)
                        {
                            Writer.Write(new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(decimal_value - 2)));
                            return;
                        }
                    }
                    Writer.Write(DateTime.ParseExact(value.ToString()!, DataFormat, CultureInfo.InvariantCulture));
                }
                else
                {
                    Writer.Write(Convert.ToDateTime(value));
                }
            }
            else
            {
                Writer.Write((DateTime)value);
            }
        }
        catch (Exception e)
        {
            // Failures are wrapped together with the value, the column and the number of values
            // written so far.
            throw new Exceptions.WriteException(value, this, Writer.Count(), e);
        }
    }
    public override void WriteValue(string? value)
    {
        try
        {
            // Blank text and the literal "00.00.0000" are written as null. Other text is parsed
            // with the SetCulture culture when no DataFormat is set; otherwise it is parsed
            // exactly against DataFormat with the invariant culture.
            if (string.IsNullOrWhiteSpace(value))
            {
                WriteValue(DBNull.Value);
            }
            else if (value == "00.00.0000")
            {
                WriteValue(DBNull.Value);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(DataFormat))
                {
                    WriteValue(DateTime.Parse(value, useCulture, DateTimeStyles.None));
                }
                else
                {
                    WriteValue(DateTime.ParseExact(value, DataFormat, CultureInfo.InvariantCulture));
                }
            }
        }
        catch (Exception e)
        {
            throw new Exceptions.WriteException(value, this, Writer.Count(), e);
        }
    }

    public override BaseColumnHandler FromIndexSet(IndexSet set)
    {
        return new DateColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false };
    }

    public override BaseColumnHandler Clone()
    {
        return new DateColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = this.ValueCount, IsOriginal = false };
    }
    internal override BaseColumnHandler CloneWithoutIndex()
    {
        return new DateColumnHandler(Name, null!, DataSet.Clone()) { ValueCount = this.ValueCount, IsOriginal = false };
    }
    /// <summary>
    /// Reads every row once through GetNextValue and counts each distinct value, DBNull included,
    /// in one table. The database cancel callback is checked after each row. FinishReading runs
    /// even when reading throws.
    /// </summary>
    public override ColumnStatistics CalcStats()
    {
        ColumnStatistics columnStatistics = new ColumnStatistics();
        DateTime minDate = DateTime.MaxValue;
        DateTime maxDate = DateTime.MinValue;
        int nullCount = 0;
        bool cancelled = false;
        Dictionary<object, int> uniqueValuesCounter = [];
        DateTime now = DateTime.Now;
        StartReading();

        try
        {
            for (int i = 0; i < Count(); i++)
            {
                object nextValue = GetNextValue();
                if (uniqueValuesCounter.ContainsKey(nextValue))
                {
                    uniqueValuesCounter[nextValue]++;
                }
                else
                {
                    uniqueValuesCounter.Add(nextValue, 1);
                }

                if (nextValue is DateTime date)
                {
                    // CompareTo returns -1 or 1 for an earlier or later date; ties keep the
                    // current bound.
                    minDate = (date.CompareTo(minDate) == -1) ? date : minDate;
                    maxDate = (date.CompareTo(maxDate) == 1) ? date : maxDate;
                }
                else
                {
                    nullCount++;
                }
                if (ParentTable.Database.CancelCallback(i, 0, Count(), now))
                {
                    cancelled = true;
                    break;
                }
            }
        }
        finally
        {
            FinishReading();
        }
        // If every row is null, the display values show "<NULL>". Otherwise they use the current
        // culture's short date pattern.
        if (nullCount == Count())
        {
            columnStatistics.MinValue = "<NULL>";
            columnStatistics.MaxValue = "<NULL>";
        }
        else
        {
            columnStatistics.MinValue = minDate.ToString("d");
            columnStatistics.MaxValue = maxDate.ToString("d");
        }
        columnStatistics.CountNull = nullCount.ToString("#,##0");
        columnStatistics.Count = Count();
        // After a cancel, the display strings reflect only the rows read so far, while the typed
        // fields and TypedValuesComplete stay unset.
        if (!cancelled)
        {
            columnStatistics.CountNullValue = nullCount;
            if (nullCount < Count())
            {
                columnStatistics.MinDate = minDate;
                columnStatistics.MaxDate = maxDate;
            }
            columnStatistics.TypedValuesComplete = true;
        }
        columnStatistics.TransformReduceAndSortData(uniqueValuesCounter);
        return columnStatistics;
    }
    /// <summary>
    /// Ticks are never negative, so their big-endian bytes compare the same way as the dates. XOR
    /// with long.MaxValue flips every bit except the sign, giving a still non-negative number in
    /// reverse order: 0 ticks becomes long.MaxValue. DBNull uses 0 ticks, which puts nulls first
    /// when ascending and last when descending.
    /// </summary>
    protected override byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict)
    {
        if (value is DBNull)
            value = DateTime.MinValue;
        long ticks = ((DateTime)value).Ticks;
        if (!ascending)
        {
            ticks ^= long.MaxValue;
        }
        byte[] bytes = BitConverter.GetBytes(ticks);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);

        return bytes;
    }

    /// <summary>
    /// Writes the same 8 bytes as the array overload into span at start, so span needs 8 free bytes
    /// from that position.
    /// </summary>
    protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict)
    {
        long ticks = value is DBNull ? DateTime.MinValue.Ticks : ((DateTime)value).Ticks;
        if (!ascending)
        {
            ticks ^= long.MaxValue;
        }
        Span<byte> tickBytes = stackalloc byte[8];
        BitConverter.TryWriteBytes(tickBytes, ticks);
        if (BitConverter.IsLittleEndian)
            tickBytes.Reverse();

        for (int i = 0; i < tickBytes.Length; i++)
        {
            span[i + start] = tickBytes[i];
        }
    }

    public override int GetSortBytesLenght()
    {
        return 8;
    }
}
