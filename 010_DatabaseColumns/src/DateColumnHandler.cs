using Database.IO.Reader;
using Database.IO.Writer;
using Database.Sets;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace Database.Columns;
/// <summary>
/// Handler for DateTime columns. It parses imported text or Excel serials, computes date statistics
/// and builds 8-byte sort keys.
/// </summary>
public class DateColumnHandler : BaseColumnHandler
{
    public override Type DataType => typeof(DateTime);
    public override bool IsReading => Reader != null;

    protected DateReader Reader = null!;
    protected DateWriter Writer = null!;
    private CultureInfo useCulture = CultureInfo.CurrentCulture;

    /// <summary>
    /// Stored in place of null, so any stored DateTime.MinValue reads back as DBNull.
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
        int num = IndexSet.IndexAt(index);
        if (num == -1)
        {
            return DBNull.Value;
        }

        DateTime dateTime = Reader.ReadAt(num);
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
    public object GetFullValueAt(int index)
    {
        currentIndex = index + 1;
        int num = IndexSet.IndexAt(index);
        if (num == -1)
        {
            return DBNull.Value;
        }

        DateTime dateTime = Reader.ReadAt(num);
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
        // Sorted index sets stream with a buffer scaled by GetBufferSizeMulti. Unsorted ones read
        // scattered rows and buffer only 100.
        int buffersize = (int)(10000 * GetBufferSizeMulti());
        if (!IndexSet.IsSorted) { buffersize = 100; }
        Reader = new DateReader(DataSet.GetDataLocation(ParentTable.Database), buffersize, !IndexSet.IsSorted);
        currentIndex = 0;
        ValueCount = Reader.Count();
    }
    public override void FinishReading()
    {
        if (Reader != null)
        {
            Reader.Close();
            // Clearing Reader lets StartReading run again, since it throws while a reader is set.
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
                // The count is taken before the writer is closed and released. The new DataSet
                // path is relative: the table ID plus the file name.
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
            if (value == null || value.Equals(DBNull.Value))
            {
                value = NULL_VALUE;
            }
            if (value is not DateTime)
            {
                if (!string.IsNullOrWhiteSpace(DataFormat))
                {
                    if (DataFormat == "Excel")
                    {
                        // Excel serials count from the base date minus two days. Serial 2 gives
                        // the base date and serial 3 the day after. Serials above 60 therefore
                        // line up with the spreadsheet system that counts a 29 February 1900.
                        if (value is long long_value)
                        {
                            Writer.Write(new DateTime(1900, 1, 1).AddDays(long_value - 2));
                            return;
                        }
                        else if (value is decimal decimal_value)
                        {
                            // A fractional serial keeps its fraction as time of day, so 2.5 gives
                            // noon on the base date.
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
            throw new Exceptions.WriteException(value, this, Writer.Count(), e);
        }
    }
    public override void WriteValue(string? value)
    {
        try
        {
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
                // Without DataFormat, text is parsed with the culture from SetCulture, which
                // defaults to the current culture. With DataFormat, the exact format is required
                // under the invariant culture.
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
    public override ColumnStatistics CalcStats()
    {
        ColumnStatistics columnStatistics = new ColumnStatistics();
        DateTime dateTime = DateTime.MaxValue;
        DateTime dateTime2 = DateTime.MinValue;
        int num = 0;
        bool flag = false;
        Dictionary<object, int> dictionary = [];
        // Start time passed to CancelCallback, which can end the scan early.
        DateTime now = DateTime.Now;
        StartReading();

        try
        {
            for (int i = 0; i < Count(); i++)
            {
                object nextValue = GetNextValue();
                if (dictionary.ContainsKey(nextValue))
                {
                    dictionary[nextValue]++;
                }
                else
                {
                    dictionary.Add(nextValue, 1);
                }

                // Min and max start at opposite extremes, so they only move once a non-null date
                // is seen.
                if (nextValue is DateTime dateTime4)
                {
                    dateTime = (dateTime4.CompareTo(dateTime) == -1) ? dateTime4 : dateTime;
                    dateTime2 = (dateTime4.CompareTo(dateTime2) == 1) ? dateTime4 : dateTime2;
                }
                else
                {
                    num++;
                }
                if (ParentTable.Database.CancelCallback(i, 0, Count(), now))
                {
                    flag = true;
                    break;
                }
            }
        }
        finally
        {
            FinishReading();
        }
        // If every row is null, the extremes never moved, so "<NULL>" is shown instead.
        if (num == Count())
        {
            columnStatistics.MinValue = "<NULL>";
            columnStatistics.MaxValue = "<NULL>";
        }
        else
        {
            columnStatistics.MinValue = dateTime.ToString("d");
            columnStatistics.MaxValue = dateTime2.ToString("d");
        }
        columnStatistics.CountNull = num.ToString("#,##0");
        columnStatistics.Count = Count();
        // On cancel, the typed fields stay unset and TypedValuesComplete stays false. The text
        // fields and groups then cover only the rows already read.
        if (!flag)
        {
            columnStatistics.CountNullValue = num;
            if (num < Count())
            {
                columnStatistics.MinDate = dateTime;
                columnStatistics.MaxDate = dateTime2;
            }
            columnStatistics.TypedValuesComplete = true;
        }
        // Count was set above because grouping divides by it.
        columnStatistics.TransformReduceAndSortData(dictionary);
        return columnStatistics;
    }
    protected override byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict)
    {
        // Ticks are never negative, so their big-endian bytes compare in date order. Null uses
        // tick 0 and sorts first when ascending.
        if (value is DBNull)
            value = DateTime.MinValue;
        long num = ((DateTime)value).Ticks;
        if (!ascending)
        {
            // XOR with long.MaxValue flips every bit except the sign. This reverses the order
            // while keeping the value non-negative, so null sorts last.
            num ^= long.MaxValue;
        }
        byte[] bytes = BitConverter.GetBytes(num);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);

        return bytes;
    }

    protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict)
    {
        // Must produce the same bytes as the array overload. The span needs 8 free bytes from
        // start.
        long num = value is DBNull ? DateTime.MinValue.Ticks : ((DateTime)value).Ticks;
        if (!ascending)
        {
            num ^= long.MaxValue;
        }
        Span<byte> span2 = stackalloc byte[8];
        BitConverter.TryWriteBytes(span2, num);
        if (BitConverter.IsLittleEndian)
            span2.Reverse();

        for (int i = 0; i < span2.Length; i++)
        {
            span[i + start] = span2[i];
        }
    }

    public override int GetSortBytesLenght()
    {
        return 8;
    }
}
