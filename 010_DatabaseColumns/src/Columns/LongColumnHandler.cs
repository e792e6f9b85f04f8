/*
 * Stores whole numbers in a column file through a LongReader and a LongWriter, and maps null to
 * long.MinValue both ways. Text becomes a number after its formatting characters are stripped.
 * Reading runs StartReading, then GetValueAt for each row through the index set, then
 * FinishReading. Writing runs StartWriting, then WriteValue for each value, then FinishWriting,
 * which passes the written file to UseWrittenFile. Each Start call throws while its reader or
 * writer is already open.
 */
using Database.IO.Reader;
using Database.IO.Writer;
using Database.Sets;
using System.Globalization;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>
/// Whole-number column. long.MinValue is stored for null. Text is parsed after removing white
/// space, currency signs and thousands separators (from the culture, or the first character of
/// DataFormat).
/// </summary>
public sealed class LongColumnHandler : NumberColumnHandler
{
    /// <summary>
    /// This is the null marker in the file, so a real value of long.MinValue also reads back as
    /// DBNull.
    /// </summary>
    private const long NULL_VALUE = long.MinValue;

    public override Type DataType => typeof(long);
    public override bool IsReading => Reader != null;

    private CultureInfo useCulture = CultureInfo.CurrentCulture;
    private LongReader Reader = null!;
    private LongWriter Writer = null!;

    public LongColumnHandler(string name, BaseIndexSet index, DataSet? data = null) : base(name, data, index)
    {
    }

    public LongColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
    }

    public void SetCulture(CultureInfo cult) => useCulture = cult;

    public override object GetValueAt(int index)
    {
        currentIndex = index + 1;
        // A result of -1 from the index set means the row has no stored value, and it returns
        // DBNull without reading the file.
        int referencedIndex = IndexSet.IndexAt(index);
        if (referencedIndex == -1)
            return DBNull.Value;
        long value = Reader.ReadAt(referencedIndex);
        return value == NULL_VALUE ? DBNull.Value : value;
    }

    public override void StartReading()
    {
        if (DataSet == null)
            throw new NullReferenceException("Column has no attatched DataSet");
        if (Reader != null)
            throw new IOException("Column " + Name + " is already reading");
        // A sorted index set gets a buffer of 10000 times the multiplier, which is 20000 at a
        // multiplier of 2. An unsorted set gets 100, and the reader is told the set is unsorted.
        int buffersize = IndexSet.IsSorted ? (int)(10000 * GetBufferSizeMulti()) : 100;
        Reader = new LongReader(DataSet.GetDataLocation(ParentTable.Database), buffersize, !IndexSet.IsSorted);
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
        // The index set is finished even when no reader was open.
        IndexSet.Finish();
    }

    public override string StartWriting(int buffersize = 1000)
    {
        ThousandsSeparator = useCulture.NumberFormat.NumberGroupSeparator;
        CurrencySymbol = useCulture.NumberFormat.CurrencySymbol;
        if (!string.IsNullOrEmpty(DataFormat))
            ThousandsSeparator = DataFormat[0].ToString();
        string path = Path.Combine(ParentTable.DataPath, ID.ToString());
        if (Writer != null)
            throw new IOException("Column " + Name + " is already writing");
        Writer = new LongWriter(path, buffersize);
        return path;
    }

    public override string FinishWriting(bool useResultAsNewDataSet)
    {
        if (Writer == null)
            return "";
        string datapath = UseWrittenFile(Writer.GetDataPath(), Writer.Count(), useResultAsNewDataSet);
        Writer.Close();
        Writer = null!;
        return datapath;
    }

    public override void WriteValue(object? value)
    {
        try
        {
            // Input that is not a number makes Convert.ToInt64 throw. The exception is wrapped
            // with the value and the count of values already written.
            Writer.Write(value == null || value == DBNull.Value ? NULL_VALUE : Convert.ToInt64(value, CultureInfo.InvariantCulture));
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
                return;
            }
            value = WhiteSpace.Replace(value, "");
            if (CurrencySymbol.Length > 0)
                value = value.Replace(CurrencySymbol, "");
            if (ThousandsSeparator.Length > 0)
                value = value.Replace(ThousandsSeparator, "");
            // For example, " $1,234 " loses its spaces, then the culture's currency symbol and
            // separator, then any remaining € or $, which leaves 1234. A leading sign is still
            // accepted.
            WriteValue(long.Parse(value.Replace("€", "").Replace("$", ""), NumberStyles.Integer, CultureInfo.InvariantCulture));
        }
        catch (Exceptions.WriteException)
        {
            // A WriteException from the nested WriteValue is passed on unchanged so it is not
            // wrapped twice.
            throw;
        }
        catch (Exception e)
        {
            throw new Exceptions.WriteException(value, this, Writer.Count(), e);
        }
    }

    public override BaseColumnHandler FromIndexSet(IndexSet set) => new LongColumnHandler(Name, set, DataSet.Clone()) { IsOriginal = false };

    /// <summary>
    /// The clone gets copies of both the index set and the data set, keeps ValueCount, and is
    /// marked as not original.
    /// </summary>
    public override BaseColumnHandler Clone() => new LongColumnHandler(Name, IndexSet.Clone(), DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };

    internal override BaseColumnHandler CloneWithoutIndex() => new LongColumnHandler(Name, null!, DataSet.Clone()) { ValueCount = ValueCount, IsOriginal = false };
}
