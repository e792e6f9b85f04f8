using Database.Columns;
using Database.Exceptions;
using Database.IO.Writer;
using Database.Sets;
using System.Xml.Linq;

namespace Database;

/// <summary>
/// A table: an ordered list of columns, kept in the folder &lt;root&gt;/&lt;ID&gt;. The folder holds
/// the columns' data files, the views' index sets (&lt;set&gt;.idx) and, once saved, table.xml.
/// Clones and views may read data files of other tables' folders.
/// </summary>
public sealed class TableHandler
{
    public const string TableFileName = "table.xml";

    private readonly List<BaseColumnHandler> _columns = [];
    /// <summary>Index sets met while loading, so columns that shared a set share it again.</summary>
    private readonly Dictionary<string, IndexSet> _loadedIndexSets = [];

    public string Name { get; private set; }
    public Guid ID { get; }
    public DatabaseHandler Database { get; }

    /// <summary>The table's folder (absolute).</summary>
    public string DataPath => Path.Combine(Database.RootDir, ID.ToString());

    public int ColumnCount => _columns.Count;

    /// <summary>Rows of the longest column (computed index columns left aside).</summary>
    public int RowCount => _columns.Where(c => c is not IndexColumnHandler).Select(c => c.Count()).DefaultIfEmpty(0).Max();

    internal TableHandler(string name, DatabaseHandler database) : this(name, database, Guid.NewGuid())
    {
        Directory.CreateDirectory(DataPath);
    }

    private TableHandler(string name, DatabaseHandler database, Guid id)
    {
        Name = name;
        Database = database;
        ID = id;
    }

    public void SetName(string name) => Name = name;

    #region Columns
    public BaseColumnHandler CreateColumn(string name, Type columnHandlerType)
    {
        if (ColumnExists(name))
            throw new DuplicateColumnException(name, Name);
        BaseColumnHandler column = BaseColumnHandler.CreateColumnHandler(Database, name, columnHandlerType, true, null);
        AddColumn(column);
        return column;
    }

    public void AddColumn(BaseColumnHandler column)
    {
        if (ColumnExists(column.Name))
            throw new DuplicateColumnException(column.Name, Name);
        column.ParentTable = this;
        _columns.Add(column);
    }

    /// <summary>The new column takes the place of the named one; it keeps its own name.</summary>
    public void ReplaceColumn(string colNameToReplace, BaseColumnHandler column)
    {
        if (column.Name != colNameToReplace && _columns.Exists(c => c != column && c.Name == column.Name))
            throw new DuplicateColumnException(column.Name, Name);
        _columns.Remove(column);
        int position = _columns.IndexOf(GetColumn(colNameToReplace));
        column.ParentTable = this;
        _columns[position] = column;
    }

    public void RemoveColumn(string name) => _columns.Remove(GetColumn(name));

    public void RemoveColumn(BaseColumnHandler column)
    {
        if (!_columns.Remove(column))
            throw new ColumnNotFoundException(column.Name, Name);
    }

    public void RenameColumn(string oldName, string newName)
    {
        BaseColumnHandler column = GetColumn(oldName);
        if (oldName != newName && ColumnExists(newName))
            throw new DuplicateColumnException(newName, Name);
        column.Name = newName;
    }

    public void MoveColumn(string colName, int newPosition) => MoveColumn(GetColumn(colName), newPosition);

    /// <summary>Positions beyond the end put the column last.</summary>
    public void MoveColumn(BaseColumnHandler column, int newPosition)
    {
        RemoveColumn(column);
        _columns.Insert(Math.Clamp(newPosition, 0, _columns.Count), column);
    }

    public BaseColumnHandler GetColumn(string name) =>
        _columns.Find(c => c.Name == name) ?? throw new ColumnNotFoundException(name, Name);

    public bool ColumnExists(string name) => _columns.Exists(c => c.Name == name);

    public List<BaseColumnHandler> GetAllColumns() => [.. _columns];

    public List<BaseColumnHandler> GetOriginalColumns() => _columns.FindAll(c => c.IsOriginal);

    public List<string> GetColumnNames() => _columns.ConvertAll(c => c.Name);

    /// <summary>
    /// The handler type of each column; every text column is reported as StringColumnHandler, the
    /// type its callers compare text columns with.
    /// </summary>
    public List<Type> GetColumnTypes() => _columns.ConvertAll(c => c is StringColumnHandler ? typeof(StringColumnHandler) : c.GetType());

    public List<Type> GetColumnDataTypes() => _columns.ConvertAll(c => c.DataType);

    public List<BaseIndexSet> GetDistinctIndexSets() =>
        _columns.Where(c => c.IndexSet != null).Select(c => c.IndexSet).Distinct(ReferenceEqualityComparer.Instance).Cast<BaseIndexSet>().ToList();

    public List<BaseColumnHandler> GetColumnsWithIndexSet(BaseIndexSet set) => _columns.FindAll(c => ReferenceEquals(c.IndexSet, set));
    #endregion

    #region Persistence
    /// <summary>Writes table.xml and the index sets of the views into the table's folder.</summary>
    public void Save()
    {
        Directory.CreateDirectory(DataPath);
        foreach (IndexSet set in GetDistinctIndexSets().OfType<IndexSet>())
            set.Save(Path.Combine(Database.RootDir, IndexSetReference(set)));
        XDocument xml = new(new XElement("Table", new XAttribute("Name", Name), new XAttribute("ID", ID),
            _columns.Select(c => c.ToXml().Root)));
        xml.Save(Path.Combine(DataPath, TableFileName));
    }

    /// <summary>Loads a table from its folder or its table.xml. The table is not registered in the database.</summary>
    public static TableHandler Load(string path, DatabaseHandler database) => Load(path, database, false);

    /// <summary>
    /// The table's ID is the name of its folder, so a table unpacked from a backup into a new
    /// folder (restoredFromBackup) takes that folder and finds its files there.
    /// </summary>
    internal static TableHandler Load(string path, DatabaseHandler database, bool restoredFromBackup)
    {
        string file = Directory.Exists(path) ? Path.Combine(path, TableFileName) : path;
        string folder = Path.GetDirectoryName(Path.GetFullPath(file))!;
        XElement root = XDocument.Load(file).Root!;
        TableHandler table = new((string)root.Attribute("Name")!, database, Guid.Parse(Path.GetFileName(folder)));
        foreach (XElement element in root.Elements("Column"))
        {
            Type type = typeof(BaseColumnHandler).Assembly.GetType((string)element.Attribute("Type")!, true)!;
            var column = (BaseColumnHandler)Activator.CreateInstance(type, new XDocument(element), table, restoredFromBackup)!;
            table._columns.Add(column);
        }
        table._loadedIndexSets.Clear();
        return table;
    }

    /// <summary>"full" for the identity set, the relative path of the set's file for a view, "" for none.</summary>
    internal string IndexSetReference(BaseIndexSet? set) => set switch
    {
        null => "",
        IndexSet view => Path.Combine(ID.ToString(), view.ID + ".idx"),
        _ => "full"
    };

    internal BaseIndexSet? ResolveIndexSet(string reference, bool restoredFromBackup)
    {
        if (reference.Length == 0)
            return null;
        if (reference == "full")
            return Database.FULL_INDEX;
        string relative = restoredFromBackup ? Path.Combine(ID.ToString(), Path.GetFileName(reference)) : reference;
        if (!_loadedIndexSets.TryGetValue(relative, out IndexSet? set))
        {
            set = IndexSet.Load(Path.Combine(Database.RootDir, relative));
            _loadedIndexSets[relative] = set;
        }
        return set;
    }

    /// <summary>The data files and index set files the table reads (absolute paths).</summary>
    internal List<string> GetFiles()
    {
        List<string> files = _columns.Where(c => c.DataSet != null).Select(c => c.DataSet.GetDataLocation(Database)).ToList();
        files.AddRange(GetDistinctIndexSets().OfType<IndexSet>().Select(s => Path.Combine(Database.RootDir, IndexSetReference(s))));
        return files.Distinct().ToList();
    }

    /// <summary>False when a data file the table reads is gone (for example dropped with the table that owned it).</summary>
    public bool HasDataFiles() => _columns.Where(c => c.DataSet != null).All(c => File.Exists(c.DataSet.GetDataLocation(Database)));

    public long GetPhysicalSizeInByte() => GetFiles().Where(File.Exists).Sum(f => new FileInfo(f).Length);
    #endregion

    #region Operations
    /// <summary>
    /// A registered copy under newName. The copy's columns read the same data files; views keep
    /// sharing one index set between the columns that shared it.
    /// </summary>
    public TableHandler Clone(string newName)
    {
        TableHandler clone = Database.CreateTable(newName);
        Dictionary<BaseIndexSet, BaseIndexSet> sets = new(ReferenceEqualityComparer.Instance);
        foreach (BaseColumnHandler column in _columns)
        {
            BaseColumnHandler copy = column.CloneWithoutIndex();
            if (column.IndexSet != null)
            {
                if (!sets.TryGetValue(column.IndexSet, out BaseIndexSet? set))
                    sets[column.IndexSet] = set = column.IndexSet.Clone();
                copy.IndexSet = set;
            }
            copy.IsOriginal = column.IsOriginal;
            copy.DataFormat = column.DataFormat;
            clone.AddColumn(copy);
        }
        return clone;
    }

    /// <summary>
    /// Gives every column its own data file in this table's folder, read in full: files of other
    /// tables are copied (or rewritten where the handler asks for it), views are written out row by
    /// row.
    /// </summary>
    public void Rebase()
    {
        foreach (BaseColumnHandler column in _columns)
        {
            if (column.DataSet == null || column is IndexColumnHandler)
                continue;
            bool full = column.IndexSet is FullIndexSet;
            if (full && Path.GetDirectoryName(column.DataSet.RelativePath) == ID.ToString())
                continue;
            if (full && column.BulkRebase())
            {
                string target = DataFileName.New(Path.Combine(DataPath, column.ID.ToString()));
                File.Copy(column.DataSet.GetDataLocation(Database), target);
                column.DataSet = new DataSet(Path.Combine(ID.ToString(), Path.GetFileName(target)));
                continue;
            }
            column.StartReading();
            try
            {
                int count = column.Count();
                column.StartWriting();
                for (int i = 0; i < count; i++)
                    column.WriteValue(column.GetValueAt(i));
            }
            finally
            {
                column.FinishReading();
            }
            column.FinishWriting(true);
        }
    }

    public List<object> Preview(int previewAmount = 1000) => [.. Preview(0, previewAmount)];

    /// <summary>Rows fromIndex (inclusive) to toIndex (exclusive) as object[] of the column values.</summary>
    public object[] Preview(int fromIndex, int toIndex)
    {
        ColumnConnector connector = new(_columns);
        int end = Math.Min(toIndex, RowCount);
        object[] rows = new object[Math.Max(0, end - fromIndex)];
        connector.StartReading();
        try
        {
            for (int i = 0; i < rows.Length; i++)
                rows[i] = connector.GetRowAt(fromIndex + i);
        }
        finally
        {
            connector.FinishReading();
        }
        return rows;
    }

    /// <summary>
    /// A new registered table of the chosen rows (positions into this table's rows) of the
    /// selected columns (all when none are named). Its columns are views on this table's data
    /// files, or their own files when rebase is set.
    /// </summary>
    public TableHandler ApplyPositionSet(string newTableName, PositionSet positions, bool rebase, params string[] selectedColumns)
    {
        List<BaseColumnHandler> columns = selectedColumns == null || selectedColumns.Length == 0
            ? [.. _columns]
            : selectedColumns.Select(GetColumn).ToList();
        TableHandler table = Database.CreateTable(newTableName);
        Dictionary<(BaseIndexSet, int), IndexSet> sets = [];
        foreach (BaseColumnHandler column in columns)
        {
            if (column.IndexSet == null)
            {
                table.AddColumn(column.Clone());
                continue;
            }
            int count = column.Count();
            if (!sets.TryGetValue((column.IndexSet, count), out IndexSet? set))
            {
                set = new IndexSet();
                for (int i = 0; i < positions.ValueCount; i++)
                {
                    int position = positions.IndexAt(i);
                    set.AddIndex(position >= 0 && position < count ? column.IndexSet.IndexAt(position) : -1);
                }
                sets[(column.IndexSet, count)] = set;
            }
            BaseColumnHandler view = column.FromIndexSet(set);
            view.IsOriginal = column.IsOriginal;
            view.DataFormat = column.DataFormat;
            table.AddColumn(view);
        }
        if (rebase)
            table.Rebase();
        return table;
    }

    public ColumnConnector GetColumnConnector(params string[] columnNames) => new(columnNames.Select(GetColumn).ToList());

    public ColumnConnector GetColumnConnector(List<string> columnNames) => new(columnNames.ConvertAll(GetColumn));
    #endregion
}
