/*
 * Reads and writes text values through a VariableStringReader and a VariableStringWriter, and
 * saves the null marker and sort-key size figures in the column's XML. A stored null, or a text
 * equal to NULL_VALUE, reads as DBNull. WriteValue(string) turns such a text into DBNull before
 * the object overload writes it, so subclasses that override that overload see it as null.
 * CalcStats orders texts by the database's CompareInfo and compare options.
 */
using Database.IO.Reader;
using Database.IO.Writer;
using Database.Sets;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>
/// Base of the text columns: reading, writing and statistics of variable-length text. A text
/// equal to NULL_VALUE counts as null. SliceLength, SortKeyLength and SumByteSize are the sort-key
/// size figures that the cached text column keeps while writing.
/// </summary>
public abstract class StringColumnHandler : BaseColumnHandler
{
    public override Type DataType => typeof(string);
    public override bool IsReading => Reader != null;

    protected VariableStringReader Reader = null!;
    protected VariableStringWriter Writer = null!;

    /// <summary>
    /// A null here means there is no marker text, and only real nulls read as DBNull.
    /// </summary>
    public string? NULL_VALUE { get; set; }
    public int SliceLength { get; set; }
    public int SortKeyLength { get; set; }
    public long SumByteSize { get; set; }

    protected StringColumnHandler(string name, BaseIndexSet indexSet, DataSet? dataSet) : base(name, dataSet, indexSet)
    {
    }

    protected StringColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup) : base(xml, parentTable, restoredFromBackup)
    {
        XElement root = xml.Root!;
        NULL_VALUE = (string?)root.Attribute("NULL_VALUE");
        // Each missing size attribute falls back to 0, and a missing NULL_VALUE leaves the marker
        // unset.
        SliceLength = (int?)root.Attribute("SliceLength") ?? 0;
        SortKeyLength = (int?)root.Attribute("SortKeyLength") ?? 0;
        SumByteSize = (long?)root.Attribute("SumByteSize") ?? 0;
    }

    public override XDocument ToXml()
    {
        XDocument xml = base.ToXml();
        // The attribute is left out when the marker is null, and the constructor then reads it
        // back as null.
        if (NULL_VALUE != null)
            xml.Root!.Add(new XAttribute("NULL_VALUE", NULL_VALUE));
        xml.Root!.Add(new XAttribute("SliceLength", SliceLength), new XAttribute("SortKeyLength", SortKeyLength), new XAttribute("SumByteSize", SumByteSize));
        return xml;
    }

    public override object GetValueAt(int index)
    {
        currentIndex = index + 1;
        int referencedIndex = IndexSet.IndexAt(index);
        if (referencedIndex == -1)
            return DBNull.Value;
        string? value = Reader.ReadAt(referencedIndex);
        if (value == null || (NULL_VALUE != null && value == NULL_VALUE))
            return DBNull.Value;
        return value;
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

    public override string FinishWriting(bool useResultAsNewDataSet)
    {
        if (Writer == null)
            return "";
        // The written file goes to UseWrittenFile with its value count before the writer is
        // closed. With no open writer, the result is an empty path.
        string datapath = UseWrittenFile(Writer.GetDataPath(), Writer.Count(), useResultAsNewDataSet);
        Writer.Close();
        Writer = null!;
        return datapath;
    }

    public override void WriteValue(object? value)
    {
        // Any non-null value is stored as its ToString() text, so the number 42 becomes "42".
        Writer.Write(value == null || value == DBNull.Value ? null : value.ToString());
    }

    /// <summary>A text equal to NULL_VALUE is written as null.</summary>
    public override void WriteValue(string? value)
    {
        if (value != null && NULL_VALUE != null && value == NULL_VALUE)
            WriteValue(DBNull.Value);
        else
            WriteValue((object?)value);
    }

    /// <summary>Adds the smallest and largest text (in the database's text order) and the text lengths.</summary>
    public override ColumnStatistics CalcStats()
    {
        var compareInfo = ParentTable.Database.CompareInfo;
        var options = ParentTable.Database.TextCompareOptions;
        string? min = null, max = null;
        int minLength = int.MaxValue, maxLength = 0;
        ColumnStatistics statistics = ScanStatistics(value =>
        {
            string text = (string)value;
            // Comparison follows the database's culture and options. With IgnoreCase, "abc" and
            // "ABC" compare equal, and whichever comes first stays the minimum.
            if (min == null || compareInfo.Compare(text, min, options) < 0) min = text;
            if (max == null || compareInfo.Compare(text, max, options) > 0) max = text;
            // Lengths count UTF-16 characters, not bytes.
            minLength = Math.Min(minLength, text.Length);
            maxLength = Math.Max(maxLength, text.Length);
        }, out bool complete);
        statistics.MinValue = min ?? "<NULL>";
        statistics.MaxValue = max ?? "<NULL>";
        // The length figures need a complete scan and at least one text. The min and max texts are
        // shown either way, as "<NULL>" when none was seen.
        if (complete && min != null)
        {
            statistics.MinTextLength = minLength;
            statistics.MaxTextLength = maxLength;
        }
        return statistics;
    }
}
