using Database.Columns;
using Database.Sets;
using System.Globalization;
using System.IO.Compression;
using System.Xml.Linq;

namespace Database;

/// <summary>
/// A file-based column store in one folder (RootDir): the catalogue &lt;name&gt;.database, one
/// folder per table (named by the table's ID), backup/ for table backups (.oabk) and tmp/. All
/// paths kept in the files are relative to RootDir, so a copied folder loads at its new place.
/// While a handler is in use it holds the catalogue file open with FileShare.None, so a second
/// handler on the same folder is refused until UnlockDatabaseFile.
/// </summary>
public sealed class DatabaseHandler
{
    public const string FileExtension = ".database";
    public const string BackupExtension = ".oabk";
    private const int DefaultModulo = 10000;

    private readonly List<TableHandler> _tables = [];
    private FileStream? _databaseFile;
    private volatile bool _cancelRequested;
    private Action<int, int, int, double>? _cancelCallback;

    /// <summary>The identity index set shared by every column that reads its whole data file.</summary>
    public readonly FullIndexSet FULL_INDEX = new();

    public string Name { get; }
    public string RootDir { get; }
    public string BackupDir => Path.Combine(RootDir, "backup");
    public string TmpDir => Path.Combine(RootDir, "tmp");
    private string DatabaseFilePath => Path.Combine(RootDir, Name + FileExtension);

    /// <summary>Every Modulo-th CancelCallback reports progress to the registered callback.</summary>
    public int Modulo { get; set; } = DefaultModulo;
    /// <summary>Counts the CancelCallback calls; -1 before the first.</summary>
    public int GenericEventCounter { get; set; } = -1;

    public int StringSortSliceLength { get; set; }
    public int MergeSortMaxMemoryInGB { get; set; } = 1;
    public string StringCompareCultureName { get; set; } = "";
    public bool StringCompareOptionIgnoreCase { get; set; }
    public bool StringCompareOptionIgnoreSymbols { get; set; }
    public bool StringCompareOptionIgnoreNonSpace { get; set; }
    public bool StringCompareOptionStringSort { get; set; }

    /// <summary>Text order of the culture named by StringCompareCultureName (invariant when empty).</summary>
    public CompareInfo CompareInfo => (string.IsNullOrEmpty(StringCompareCultureName)
        ? CultureInfo.InvariantCulture
        : CultureInfo.GetCultureInfo(StringCompareCultureName)).CompareInfo;

    public CompareOptions TextCompareOptions =>
        (StringCompareOptionIgnoreCase ? CompareOptions.IgnoreCase : CompareOptions.None)
        | (StringCompareOptionIgnoreSymbols ? CompareOptions.IgnoreSymbols : CompareOptions.None)
        | (StringCompareOptionIgnoreNonSpace ? CompareOptions.IgnoreNonSpace : CompareOptions.None)
        | (StringCompareOptionStringSort ? CompareOptions.StringSort : CompareOptions.None);

    /// <summary>Creates a new, empty database in rootDir and takes its lock.</summary>
    public DatabaseHandler(string name, string rootDir)
    {
        Name = name;
        RootDir = Path.GetFullPath(rootDir);
        Directory.CreateDirectory(RootDir);
        Directory.CreateDirectory(BackupDir);
        Directory.CreateDirectory(TmpDir);
        _databaseFile = new FileStream(DatabaseFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        Save(true);
    }

    private DatabaseHandler(string name, string rootDir, FileStream databaseFile)
    {
        Name = name;
        RootDir = rootDir;
        _databaseFile = databaseFile;
    }

    public static void CreateHiddenDirectory(string path)
    {
        DirectoryInfo info = Directory.CreateDirectory(path);
        if (OperatingSystem.IsWindows())
            info.Attributes |= FileAttributes.Hidden;
    }

    #region Catalogue
    public TableHandler CreateTable(string name)
    {
        lock (_tables)
        {
            if (Find(name) != null)
                throw new InvalidOperationException($"Table '{name}' already exists");
            TableHandler table = new(name, this);
            _tables.Add(table);
            return table;
        }
    }

    public void AddTable(TableHandler table)
    {
        lock (_tables)
        {
            if (Find(table.Name) != null)
                throw new InvalidOperationException($"Table '{table.Name}' already exists");
            _tables.Add(table);
        }
    }

    public TableHandler GetTable(string name)
    {
        lock (_tables)
            return Find(name) ?? throw new KeyNotFoundException($"Table '{name}' does not exist");
    }

    public bool TryGetTable(string name, out TableHandler table)
    {
        lock (_tables)
        {
            table = Find(name)!;
            return table != null;
        }
    }

    public bool TableExists(string name)
    {
        lock (_tables)
            return Find(name) != null;
    }

    /// <summary>True when this very table (not only its name) is registered.</summary>
    public bool TableExists(TableHandler table)
    {
        lock (_tables)
            return _tables.Contains(table);
    }

    public void RenameTable(string oldName, string newName)
    {
        lock (_tables)
        {
            TableHandler table = Find(oldName) ?? throw new KeyNotFoundException($"Table '{oldName}' does not exist");
            if (oldName != newName && Find(newName) != null)
                throw new InvalidOperationException($"Table '{newName}' already exists");
            table.SetName(newName);
        }
    }

    /// <summary>Unregisters the table and deletes its folder with the data files in it.</summary>
    public void DropTable(string name)
    {
        TableHandler table;
        lock (_tables)
        {
            table = Find(name) ?? throw new KeyNotFoundException($"Table '{name}' does not exist");
            _tables.Remove(table);
        }
        DeleteFolder(table);
    }

    public void DropTable(TableHandler table)
    {
        lock (_tables)
            _tables.Remove(table);
        DeleteFolder(table);
    }

    /// <summary>Drops the table only when this very table is registered; tells whether it did.</summary>
    public bool DropTableIfSame(TableHandler table)
    {
        lock (_tables)
        {
            if (!_tables.Remove(table))
                return false;
        }
        DeleteFolder(table);
        return true;
    }

    public void DropAll()
    {
        List<TableHandler> tables;
        lock (_tables)
        {
            tables = [.. _tables];
            _tables.Clear();
        }
        foreach (TableHandler table in tables)
            DeleteFolder(table);
    }

    private TableHandler? Find(string name) => _tables.Find(t => t.Name == name);

    private static void DeleteFolder(TableHandler table)
    {
        if (Directory.Exists(table.DataPath))
            Directory.Delete(table.DataPath, true);
    }
    #endregion

    #region Persistence
    /// <summary>Writes the catalogue and, unless onlyDbFile, every table's table.xml.</summary>
    public void Save(bool onlyDbFile = false)
    {
        List<TableHandler> tables;
        lock (_tables)
            tables = [.. _tables];
        if (!onlyDbFile)
            foreach (TableHandler table in tables)
                table.Save();

        XDocument xml = new(new XElement("Database",
            new XAttribute("Name", Name),
            new XAttribute("Modulo", Modulo),
            new XAttribute("StringSortSliceLength", StringSortSliceLength),
            new XAttribute("MergeSortMaxMemoryInGB", MergeSortMaxMemoryInGB),
            new XAttribute("StringCompareCultureName", StringCompareCultureName ?? ""),
            new XAttribute("IgnoreCase", StringCompareOptionIgnoreCase),
            new XAttribute("IgnoreSymbols", StringCompareOptionIgnoreSymbols),
            new XAttribute("IgnoreNonSpace", StringCompareOptionIgnoreNonSpace),
            new XAttribute("StringSort", StringCompareOptionStringSort),
            tables.Select(t => new XElement("Table", new XAttribute("Name", t.Name), new XAttribute("ID", t.ID)))));

        if (_databaseFile == null)
        {
            xml.Save(DatabaseFilePath);
            return;
        }
        _databaseFile.SetLength(0);
        _databaseFile.Position = 0;
        xml.Save(_databaseFile);
        _databaseFile.Flush(true);
    }

    /// <summary>
    /// Opens the database in rootDir (the folder holding one &lt;name&gt;.database) with its saved
    /// tables, and takes its lock. An IOException tells that another handler holds it.
    /// </summary>
    public static DatabaseHandler Load(string rootDir)
    {
        string root = Path.GetFullPath(rootDir);
        string[] files = Directory.GetFiles(root, "*" + FileExtension);
        if (files.Length != 1)
            throw new FileNotFoundException($"'{root}' holds {files.Length} database files instead of one");
        FileStream file = new(files[0], FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        try
        {
            XElement xml = XDocument.Load(file).Root!;
            DatabaseHandler database = new(Path.GetFileNameWithoutExtension(files[0]), root, file)
            {
                Modulo = (int?)xml.Attribute("Modulo") ?? DefaultModulo,
                StringSortSliceLength = (int?)xml.Attribute("StringSortSliceLength") ?? 0,
                MergeSortMaxMemoryInGB = (int?)xml.Attribute("MergeSortMaxMemoryInGB") ?? 1,
                StringCompareCultureName = (string?)xml.Attribute("StringCompareCultureName") ?? "",
                StringCompareOptionIgnoreCase = (bool?)xml.Attribute("IgnoreCase") ?? false,
                StringCompareOptionIgnoreSymbols = (bool?)xml.Attribute("IgnoreSymbols") ?? false,
                StringCompareOptionIgnoreNonSpace = (bool?)xml.Attribute("IgnoreNonSpace") ?? false,
                StringCompareOptionStringSort = (bool?)xml.Attribute("StringSort") ?? false,
            };
            Directory.CreateDirectory(database.BackupDir);
            Directory.CreateDirectory(database.TmpDir);
            foreach (XElement table in xml.Elements("Table"))
            {
                TableHandler loaded = TableHandler.Load(Path.Combine(root, (string)table.Attribute("ID")!), database);
                loaded.SetName((string)table.Attribute("Name")!);
                database._tables.Add(loaded);
            }
            return database;
        }
        catch
        {
            file.Dispose();
            throw;
        }
    }

    /// <summary>Releases the catalogue file so the folder can be copied or opened by another handler.</summary>
    public void UnlockDatabaseFile()
    {
        _databaseFile?.Dispose();
        _databaseFile = null;
    }

    /// <summary>Ends every read still open on the tables' columns. The lock is kept.</summary>
    public void Close()
    {
        lock (_tables)
            foreach (TableHandler table in _tables)
                foreach (BaseColumnHandler column in table.GetAllColumns())
                    if (column.IsReading)
                        column.FinishReading();
    }

    /// <summary>Releases the lock and deletes the whole database folder.</summary>
    public void Delete()
    {
        UnlockDatabaseFile();
        lock (_tables)
            _tables.Clear();
        if (Directory.Exists(RootDir))
            Directory.Delete(RootDir, true);
    }

    public long GetPhysicalSizeInByte() =>
        new DirectoryInfo(RootDir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
    #endregion

    #region Backups
    /// <summary>
    /// Writes backup/&lt;unique&gt;.oabk: a zip of the table's table.xml, its data files (also those
    /// in other tables' folders) and its index sets. Returns the file name.
    /// </summary>
    public string BackupTable(string tableName)
    {
        TableHandler table = GetTable(tableName);
        table.Save();
        Directory.CreateDirectory(BackupDir);
        string fileName = Guid.NewGuid() + BackupExtension;
        using ZipArchive zip = ZipFile.Open(Path.Combine(BackupDir, fileName), ZipArchiveMode.Create);
        zip.CreateEntryFromFile(Path.Combine(table.DataPath, TableHandler.TableFileName), TableHandler.TableFileName);
        foreach (string file in table.GetFiles())
            zip.CreateEntryFromFile(file, Path.GetFileName(file));
        return fileName;
    }

    /// <summary>
    /// Unpacks backup/fileName into a new table folder and loads the table from it. The table is
    /// not registered: the caller names it and adds it.
    /// </summary>
    public TableHandler RestoreTable(string fileName)
    {
        string folder = Path.Combine(RootDir, Guid.NewGuid().ToString());
        ZipFile.ExtractToDirectory(Path.Combine(BackupDir, fileName), folder);
        return TableHandler.Load(folder, this, true);
    }
    #endregion

    #region Cancel and progress
    /// <summary>
    /// Called by long operations after each item. Reports progress to the registered callback on
    /// every Modulo-th call and tells whether the operation is to stop (after CancelOperation).
    /// </summary>
    public bool CancelCallback(int countHandled, int countWritten, int countDatasets, DateTime startTime)
    {
        GenericEventCounter++;
        if (_cancelCallback != null && Modulo > 0 && GenericEventCounter % Modulo == 0)
            _cancelCallback(countHandled, countWritten, countDatasets, (DateTime.Now - startTime).TotalSeconds);
        return _cancelRequested;
    }

    /// <summary>callback(handled, written, total, seconds since the operation started).</summary>
    public void RegisterCancelCallback(Action<int, int, int, double> callback) => _cancelCallback = callback;

    public void CancelOperation() => _cancelRequested = true;

    public void ResumeOperations() => _cancelRequested = false;

    public void ResetModulo() => Modulo = DefaultModulo;
    #endregion
}
