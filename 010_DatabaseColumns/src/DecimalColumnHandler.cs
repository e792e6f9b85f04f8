/*
 * Stores a decimal column with decimal.MinValue standing for null, reading through a DecimalReader
 * and writing through a DecimalWriter opened by StartReading and StartWriting. StartWriting also
 * fixes the thousands separator, decimal separator and currency symbol that WriteValue(string)
 * strips or normalizes before parsing, so it must run before text values arrive. CalcStats makes
 * one read pass for minimum, maximum, sum, average, spread and distinct value counts. GetSortBytes
 * builds 16-byte keys from the integer and fraction parts.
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
public sealed class DecimalColumnHandler : NumberColumnHandler
{
    public override Type DataType => typeof(decimal);

    CultureInfo useCulture = CultureInfo.CurrentCulture;

    private DecimalReader Reader = null!;
    private DecimalWriter Writer = null!;
    public override bool IsReading => Reader != null;

    /// <summary>
    /// StartWriting sets this from the culture or from DataFormat; it holds "." only before that.
    /// </summary>
    public string DecimalSeparator = ".";

    public DecimalColumnHandler(string name, BaseIndexSet index, DataSet? data = null) : base(name, data, index)
    {
    }
    public DecimalColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
    }

    public void SetCulture(CultureInfo cult) => useCulture = cult;
    public override void FinishReading()
    {
        if (Reader != null)
        {
            Reader.Close();
            Reader = null!;
        }
        IndexSet.Finish();
    }

    public override object GetValueAt(int index)
    {
        currentIndex = index + 1;
        int referencedIndex = IndexSet.IndexAt(index);
        if (referencedIndex == -1)
        {
            return DBNull.Value;
        }
        object value = Reader.ReadAt(referencedIndex);
        // A stored decimal.MinValue always reads back as DBNull, so that number cannot be kept as
        // a value.
        if ((decimal)value == decimal.MinValue)
        {
            return DBNull.Value;
        }
        return value;
    }
    public override string GetValueAt(int index, string formatString)
    {
        object value = GetValueAt(index);
        if (value is decimal de)
        {
            return de.ToString(formatString);
        }
        return "";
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
        int buffersize = (int)(10000 * GetBufferSizeMulti());
        if (!IndexSet.IsSorted) { buffersize = 100; }
        Reader = new DecimalReader(DataSet.GetDataLocation(ParentTable.Database), buffersize, !IndexSet.IsSorted);
        currentIndex = 0;
        ValueCount = Reader.Count();
    }
    /// <summary>
    /// Culture values come first. A DataFormat then overrides the two separators with its first two
    /// characters, thousands first and decimal second, so ".," reads "1.234,50" as 1234.50. The
    /// currency symbol always comes from the culture.
    /// </summary>
    public override string StartWriting(int buffersize = 1000)
    {
        ThousandsSeparator = useCulture.NumberFormat.NumberGroupSeparator;
        DecimalSeparator = useCulture.NumberFormat.NumberDecimalSeparator;
        CurrencySymbol = useCulture.NumberFormat.CurrencySymbol;
        if (!string.IsNullOrEmpty(DataFormat))
        {
            ThousandsSeparator = DataFormat[0].ToString();
            DecimalSeparator = DataFormat[1].ToString();
        }
        string path = Path.Combine(ParentTable.DataPath, ID.ToString());
        if (Writer != null)
        {
            throw new IOException("Column " + Name + " is already writing");
        }
        Writer = new DecimalWriter(path, buffersize);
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
            // Null and DBNull are stored as decimal.MinValue. Other values go through
            // Convert.ToDecimal, which parses numeric strings with the current culture.
            if (value == null || value.Equals(DBNull.Value))
            {
                value = decimal.MinValue;
            }
            Writer.Write(Convert.ToDecimal(value));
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
            else
            {
                // Euro, dollar and the culture's symbol all become ¤, the invariant culture's
                // currency symbol, which NumberStyles.Any accepts. The thousands separator is
                // removed before the decimal separator becomes ".", so with "." and "," the text
                // "1.234,50 €" turns into "1234.50¤" and parses as 1234.50.
                value = WhiteSpace.Replace(value, "");
                value = value.Replace("€", "¤").Replace("$", "¤").Replace(CurrencySymbol, "¤").Replace(ThousandsSeparator, "").Replace(DecimalSeparator, ".");
                WriteValue(decimal.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture));
            }
        }
        catch (Exception e)
        {
            throw new Exceptions.WriteException(value, this, Writer.Count(), e);
        }
    }
    public override BaseColumnHandler FromIndexSet(IndexSet set)
    {
        return new DecimalColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false };
    }

    public override BaseColumnHandler Clone()
    {
        return new DecimalColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = this.ValueCount, IsOriginal = false };
    }
    internal override BaseColumnHandler CloneWithoutIndex()
    {
        return new DecimalColumnHandler(Name, null!, DataSet.Clone()) { ValueCount = this.ValueCount, IsOriginal = false };
    }
    /// <summary>
    /// Reads each row once, counts distinct values including DBNull, and stops early if the
    /// database cancel callback asks it to. Sum, minimum and maximum stay in decimal, while mean
    /// and spread use Welford's running update in double.
    /// </summary>
    public override ColumnStatistics CalcStats()
    {
        ColumnStatistics columnStatistics = new ColumnStatistics();
        decimal min = decimal.MaxValue;
        decimal max = decimal.MinValue;
        decimal sum = default;
        int nullCount = 0;
        bool cancelled = false;
        int valueCount = 0;
        double mean = 0;
        double M2 = 0;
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

                if (nextValue is decimal)
                {
                    decimal number = (decimal)nextValue;
                    sum += number;
                    min = Math.Min(min,number);
                    max = Math.Max(max, number);
                    valueCount++;

                    double doubleValue = (double)number;
                    // For the values 2 then 4, the first step gives mean 2 and M2 0. The second
                    // gives delta 2, mean 3 and M2 2, which SetSpread turns into population
                    // variance 1 and sample variance 2.
                    double delta = doubleValue - mean;
                    mean += delta / valueCount;
                    M2 += delta * (doubleValue - mean);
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
        // All-null columns show "<NULL>" for all four display values. Otherwise the average
        // divides the sum by the non-null count.
        if (nullCount == Count())
        {
            columnStatistics.MinValue = "<NULL>";
            columnStatistics.MaxValue = "<NULL>";
            columnStatistics.SumValue = "<NULL>";
            columnStatistics.AvgValue = "<NULL>";
        }
        else
        {
            columnStatistics.MinValue = min.ToString("#,##0.##");
            columnStatistics.MaxValue = max.ToString("#,##0.##");
            columnStatistics.SumValue = sum.ToString("#,##0.##");
            columnStatistics.AvgValue = (sum / (Count() - nullCount)).ToString("#,##0.##");
        }
        columnStatistics.CountNull = nullCount.ToString("#,##0");
        columnStatistics.Count = Count();
        // On cancel, the typed fields stay null and TypedValuesComplete stays false, while the
        // display strings show the partial pass.
        if (!cancelled)
        {
            columnStatistics.CountNullValue = nullCount;
            if (nullCount < Count())
            {
                columnStatistics.MinNumber = min;
                columnStatistics.MaxNumber = max;
                columnStatistics.SumNumber = sum;
                columnStatistics.AvgNumber = sum / (Count() - nullCount);
                columnStatistics.SetSpread(valueCount, M2);
            }
            columnStatistics.TypedValuesComplete = true;
        }
        columnStatistics.TransformReduceAndSortData(uniqueValuesCounter);
        return columnStatistics;
    }

    /// <summary>
    /// Builds a 16-byte key: 8 big-endian bytes for the floor of the value, then 8 for the scaled
    /// fraction. Fraction digits beyond the seventeenth are dropped, so values differing only there
    /// get equal keys.
    /// </summary>
    protected override byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict)
    {
        byte[] returnBytes = new byte[16];
        if (value is decimal dec)
        {
            // Seventeen fixed fractional digits turn the fraction into a fixed-width integer whose
            // size follows the fraction. For example, 2.5 splits into 2 and 50000000000000000.
            // The integer part is the floor, so -2.5 splits into -3 and 50000000000000000.
            decimal intPart = Math.Floor(dec);
            long valpre = (long)intPart;
            long valpost = (long)((dec - intPart) * 100000000000000000m);

            byte[] pre = BitConverter.GetBytes(valpre);
            byte[] post = BitConverter.GetBytes(valpost);

            // For descending order, both parts are bit-inverted before byte order and the sign
            // flip are applied. With this, 2 yields a prefix starting 0x7F and -3 one starting
            // 0x80, which reverses their order.
            if (!ascending)
            {
                pre[0] = (byte)(pre[0] ^ 255);
                pre[1] = (byte)(pre[1] ^ 255);
                pre[2] = (byte)(pre[2] ^ 255);
                pre[3] = (byte)(pre[3] ^ 255);
                pre[4] = (byte)(pre[4] ^ 255);
                pre[5] = (byte)(pre[5] ^ 255);
                pre[6] = (byte)(pre[6] ^ 255);
                pre[7] = (byte)(pre[7] ^ 255);
                post[0] = (byte)(post[0] ^ 255);
                post[1] = (byte)(post[1] ^ 255);
                post[2] = (byte)(post[2] ^ 255);
                post[3] = (byte)(post[3] ^ 255);
                post[4] = (byte)(post[4] ^ 255);
                post[5] = (byte)(post[5] ^ 255);
                post[6] = (byte)(post[6] ^ 255);
                post[7] = (byte)(post[7] ^ 255);
            }
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(pre);
                Array.Reverse(post);
            }
            // Flipping the top bit makes signed order match plain byte order: ascending, -3 starts
            // with 0x7F and 2 with 0x80.
            pre[0] = (byte)(pre[0] ^ 128);

            Array.Copy(pre, 0, returnBytes, 0, 8);
            Array.Copy(post, 0, returnBytes, 8, 8);

            return returnBytes;
        }

        // A non-decimal value such as DBNull gets all zero bytes for ascending order and all 255
        // for descending, the lowest and highest possible keys.
        if (!ascending)
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = 255;

        return returnBytes;
    }

    /// <summary>
    /// Writes the same 16 bytes as the array overload into span at start: the integer part in the
    /// first 8 and the fraction in the next 8. For a non-decimal value, only descending order
    /// writes anything (255 in each byte); ascending leaves the span as it is.
    /// </summary>
    protected override void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict)
    {
        if (value is decimal dec)
        {
            decimal intPart = Math.Floor(dec);
            long valpre = (long)intPart;
            long valpost = (long)((dec - intPart) * 100000000000000000m);

            Span<byte> pre = stackalloc byte[8];
            Span<byte> post = stackalloc byte[8];

            BitConverter.TryWriteBytes(pre, valpre);
            BitConverter.TryWriteBytes(post, valpost);

            if (!ascending)
            {
                pre[0] = (byte)(pre[0] ^ 255);
                pre[1] = (byte)(pre[1] ^ 255);
                pre[2] = (byte)(pre[2] ^ 255);
                pre[3] = (byte)(pre[3] ^ 255);
                pre[4] = (byte)(pre[4] ^ 255);
                pre[5] = (byte)(pre[5] ^ 255);
                pre[6] = (byte)(pre[6] ^ 255);
                pre[7] = (byte)(pre[7] ^ 255);
                post[0] = (byte)(post[0] ^ 255);
                post[1] = (byte)(post[1] ^ 255);
                post[2] = (byte)(post[2] ^ 255);
                post[3] = (byte)(post[3] ^ 255);
                post[4] = (byte)(post[4] ^ 255);
                post[5] = (byte)(post[5] ^ 255);
                post[6] = (byte)(post[6] ^ 255);
                post[7] = (byte)(post[7] ^ 255);
            }
            if (BitConverter.IsLittleEndian)
            {
                pre.Reverse();
                post.Reverse();
            }
            pre[0] = (byte)(pre[0] ^ 128);

            for (int i = 0; i < 8; i++)
            {
                span[i + start] = pre[i];
            }
            for (int i = 0; i < 8; i++)
            {
                span[i + 8 + start] = post[i];
            }
            return;
        }
        if (!ascending)
            for (int i = 0; i < 16; i++)
                span[i + start] = 255;
    }

    public override int GetSortBytesLenght()
    {
        return 16;
    }
}
