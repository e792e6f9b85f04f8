using Database.Sets;
using System.Xml.Linq;

namespace Database.Columns;

/// <summary>
/// One column of a table: a data file (DataSet, one value per stored row) read through an index set
/// (the identity FULL_INDEX, or an IndexSet for a view). Values are read with StartReading /
/// GetValueAt / GetNextValue / FinishReading and written, append-only into a new data file, with
/// StartWriting / WriteValue / FinishWriting.
/// </summary>
public abstract class BaseColumnHandler
{
    public string Name { get; set; }
    public Guid ID { get; private set; } = Guid.NewGuid();
    public bool IsOriginal { get; set; } = true;
    public string DataFormat { get; set; } = "";
    /// <summary>Number of values in the data file (set by StartReading and FinishWriting).</summary>
    public int ValueCount { get; set; }
    public DataSet DataSet { get; set; }
    public BaseIndexSet IndexSet { get; set; }
    public TableHandler ParentTable { get; internal set; }

    /// <summary>Row read by the next GetNextValue.</summary>
    protected int currentIndex;

    public abstract Type DataType { get; }
    public abstract bool IsReading { get; }

    protected BaseColumnHandler(string name, DataSet? data, BaseIndexSet index)
    {
        Name = name;
        DataSet = data!;
        IndexSet = index;
    }

    /// <summary>
    /// Restores a column saved by ToXml. restoredFromBackup: the table was unpacked into a new
    /// folder, so the data file is looked for there.
    /// </summary>
    protected BaseColumnHandler(XDocument xml, TableHandler parentTable, bool restoredFromBackup)
    {
        XElement root = xml.Root!;
        ParentTable = parentTable;
        Name = (string)root.Attribute("Name")!;
        ID = Guid.Parse((string)root.Attribute("ID")!);
        IsOriginal = (bool)root.Attribute("IsOriginal")!;
        DataFormat = (string?)root.Attribute("DataFormat") ?? "";
        ValueCount = (int)root.Attribute("ValueCount")!;
        string data = (string?)root.Attribute("DataSet") ?? "";
        if (data.Length > 0)
            DataSet = new DataSet(restoredFromBackup ? Path.Combine(parentTable.ID.ToString(), Path.GetFileName(data)) : data);
        IndexSet = parentTable.ResolveIndexSet((string?)root.Attribute("IndexSet") ?? "", restoredFromBackup)!;
    }

    public virtual XDocument ToXml() => new(new XElement("Column",
        new XAttribute("Type", GetType().FullName!),
        new XAttribute("Name", Name),
        new XAttribute("ID", ID),
        new XAttribute("IsOriginal", IsOriginal),
        new XAttribute("DataFormat", DataFormat ?? ""),
        new XAttribute("ValueCount", ValueCount),
        new XAttribute("DataSet", DataSet?.RelativePath ?? ""),
        new XAttribute("IndexSet", ParentTable.IndexSetReference(IndexSet))));

    /// <summary>Visible rows: the entries of a view's index set, else the values of the data file.</summary>
    public virtual int Count() => IndexSet is IndexSet set ? set.ValueCount : ValueCount;

    public int GetCurrentIndex() => currentIndex;

    public object GetNextValue() => GetValueAt(currentIndex);

    public abstract object GetValueAt(int index);

    public virtual string GetValueAt(int index, string formatString)
    {
        object value = GetValueAt(index);
        if (value is DBNull)
            return "";
        return value is IFormattable formattable ? formattable.ToString(formatString, null) : value.ToString()!;
    }

    public abstract void StartReading();
    public abstract void FinishReading();
    public abstract string StartWriting(int buffersize = 1000);
    public abstract string FinishWriting(bool useResultAsNewDataSet);
    public abstract void WriteValue(object? value);

    public virtual void WriteValue(string? value) => WriteValue((object?)value);

    public abstract BaseColumnHandler FromIndexSet(IndexSet set);
    public abstract BaseColumnHandler Clone();
    internal abstract BaseColumnHandler CloneWithoutIndex();

    /// <summary>
    /// True when a rebase may copy the data file as it is; false when every value has to be
    /// written again (the handler keeps figures about the written values).
    /// </summary>
    public virtual bool BulkRebase() => true;

    /// <summary>Writes value amount times into a new data file that becomes the column's data.</summary>
    public void FillColumn(object value, int amount)
    {
        StartWriting();
        for (int i = 0; i < amount; i++)
            WriteValue(value);
        FinishWriting(true);
    }

    public virtual ColumnStatistics CalcStats() => ScanStatistics(_ => { }, out _);

    /// <summary>
    /// One pass over the visible rows: groups, nulls and count, the non-null values handed to
    /// onValue. complete is false when CancelCallback stopped the pass; the typed fields are then
    /// left unset.
    /// </summary>
    protected ColumnStatistics ScanStatistics(Action<object> onValue, out bool complete)
    {
        ColumnStatistics statistics = new();
        Dictionary<object, int> groups = [];
        int countNull = 0;
        complete = true;
        DateTime start = DateTime.Now;
        StartReading();
        try
        {
            for (int i = 0; i < Count(); i++)
            {
                object value = GetNextValue();
                groups[value] = groups.TryGetValue(value, out int amount) ? amount + 1 : 1;
                if (value is DBNull)
                    countNull++;
                else
                    onValue(value);
                if (ParentTable.Database.CancelCallback(i, 0, Count(), start))
                {
                    complete = false;
                    break;
                }
            }
        }
        finally
        {
            FinishReading();
        }
        statistics.CountNull = countNull.ToString("#,##0");
        statistics.Count = Count();
        if (complete)
        {
            statistics.CountNullValue = countNull;
            statistics.TypedValuesComplete = true;
        }
        statistics.TransformReduceAndSortData(groups);
        return statistics;
    }

    /// <summary>
    /// Ends a write: with useResultAsNewDataSet the new file (relative to the root: table folder
    /// and file name) becomes the column's data, read in full.
    /// </summary>
    protected string UseWrittenFile(string datapath, int count, bool useResultAsNewDataSet)
    {
        if (useResultAsNewDataSet)
        {
            DataSet = new DataSet(Path.Combine(ParentTable.ID.ToString(), Path.GetFileName(datapath)));
            IndexSet = ParentTable.Database.FULL_INDEX;
            ValueCount = count;
        }
        return datapath;
    }

    /// <summary>
    /// Read buffers shrink when many columns of the table are read side by side.
    /// </summary>
    protected double GetBufferSizeMulti() => Math.Clamp(20.0 / Math.Max(1, ParentTable?.ColumnCount ?? 1), 0.1, 1.0);

    /// <summary>Sort keys of the handlers that define an order of their values.</summary>
    protected virtual byte[] GetSortBytes(object value, bool ascending, HashSet<int> longTextDict) =>
        throw new NotSupportedException($"{GetType().Name} has no sort key");

    protected virtual void GetSortBytes(object value, bool ascending, int start, Span<byte> span, HashSet<int> longTextDict) =>
        throw new NotSupportedException($"{GetType().Name} has no sort key");

    public virtual int GetSortBytesLenght() => throw new NotSupportedException($"{GetType().Name} has no sort key");

    /// <summary>
    /// A new, empty column of the given handler type, reading through the database's FULL_INDEX
    /// (or the given data file). Text columns take the database's sort slice length.
    /// </summary>
    public static BaseColumnHandler CreateColumnHandler(DatabaseHandler database, string name, Type columnHandlerType, bool isOriginal, DataSet? dataSet)
    {
        BaseColumnHandler handler = columnHandlerType == typeof(IndexColumnHandler)
            ? new IndexColumnHandler { Name = name }
            : (BaseColumnHandler)Activator.CreateInstance(columnHandlerType, name, database.FULL_INDEX, dataSet)!;
        handler.IsOriginal = isOriginal;
        if (handler is StringColumnHandler text)
            text.SliceLength = database.StringSortSliceLength;
        return handler;
    }

    /// <summary>The handler type that stores values of dataType.</summary>
    public static Type GetCorrespondingColumnHandler(Type dataType)
    {
        if (dataType == typeof(long) || dataType == typeof(int) || dataType == typeof(short) || dataType == typeof(byte))
            return typeof(LongColumnHandler);
        if (dataType == typeof(decimal) || dataType == typeof(double) || dataType == typeof(float))
            return typeof(DecimalColumnHandler);
        if (dataType == typeof(string))
            return typeof(CachedStrVariableColumnHandler);
        if (dataType == typeof(DateTime))
            return typeof(DateColumnHandler);
        if (dataType == typeof(TimeSpan))
            return typeof(TimeColumnHandler);
        if (dataType == typeof(bool))
            return typeof(BoolColumnHandler);
        if (dataType == typeof(Guid))
            return typeof(GuidColumnHandler);
        throw new NotSupportedException($"No column handler stores values of type {dataType}");
    }
}
