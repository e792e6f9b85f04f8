/*
 * Wraps a DatabaseHandler from the Database library and forwards table, backup, lifecycle and
 * tuning calls to it, logging most of them to the "DB" logger. Alongside the handler it keeps a
 * cache of ColumnStatistics keyed by table name and then column name. Create, add, restore, rename
 * and drop keep the cache's table keys in step with the handler's tables. Statistics come from the
 * cache when present; otherwise they are computed from the column and cached only when their typed
 * values are complete. Most members use the handler without a null check, so CreateDatabase, Load
 * or the internal constructor must set one first.
 */
using ApplicationLogic.DatabaseWrapper.Columns;
using System.Collections.Concurrent;
using Database.Exceptions;
using DBHandling = Database;

namespace ApplicationLogic.DatabaseWrapper
{
    public class DatabaseWrapper
    {
        /// <summary>
        /// Shared logger named "DB"; Table writes its debug messages through it as well.
        /// </summary>
        internal static readonly NLog.Logger DBLogger = NLog.LogManager.GetLogger("DB");
        /// <summary>
        /// Null until CreateDatabase, Load or the internal constructor sets it; Table reads it
        /// directly when loading a table into this database.
        /// </summary>
        internal DBHandling.DatabaseHandler _Database;
        /// <summary>
        /// Outer key is the table name, inner key the column name; create, add and restore put an
        /// empty inner dictionary under the table name.
        /// </summary>
        private ConcurrentDictionary<string, ConcurrentDictionary<string, ColumnStatistics>> _StatisticsCache;

        #region Helper
        /// <summary>
        /// Returns -1 when no handler is set, so callers can tell that case apart from a real
        /// modulo.
        /// </summary>
        public int GetDataBaseModulo()
        {
            if (_Database is not null)
            {
                return _Database.Modulo;
            }
            return -1;
        }
        /// <summary>
        /// A value of zero or below, or a call without a handler, is ignored and leaves the modulo
        /// unchanged.
        /// </summary>
        public void SetDataBaseModulo(int newModulo)
        {
            if (_Database is not null && newModulo > 0)
            {
                _Database.Modulo = newModulo;
            }
        }
        /// <summary>
        /// Chooses the modulo by the size of the work count, with inclusive upper bounds: 1000
        /// gives 1, 1001 gives 10, 30000 gives 10, 2000000 gives 1000. Above 5000000 the handler's
        /// own reset is used instead of a fixed value. A count of zero or below changes nothing.
        /// </summary>
        public void CalcAndSetDataBaseModulo(int todoCount)
        {
            if (_Database is not null && todoCount > 0)
            {
                if (todoCount <= 1000)
                {
                    SetDataBaseModulo(1);
                }
                else if (todoCount <= 50000)
                {
                    SetDataBaseModulo(10);
                }
                else if (todoCount <= 500000)
                {
                    SetDataBaseModulo(100);
                }
                else if (todoCount <= 5000000)
                {
                    SetDataBaseModulo(1000);
                }
                else
                {
                    _Database.ResetModulo();
                }
            }
        }
        /// <summary>
        /// Same value as GetDataBaseModulo, including -1 when there is no handler.
        /// </summary>
        public int DBModulo
        {
            get
            {
                if (_Database is not null)
                {
                    return _Database.Modulo;
                }
                return -1;
            }
        }
        /// <summary>
        /// Does nothing when no handler is set.
        /// </summary>
        public void ResetDataBaseModulo()
        {
            if (_Database is not null)
            {
                _Database.ResetModulo();
            }
        }

        /// <summary>
        /// Returns -1 when no handler is set.
        /// </summary>
        public int GetDataBaseGenericEventCounter()
        {
            if (_Database is not null)
            {
                return _Database.GenericEventCounter;
            }
            return -1;
        }

        /// <summary>
        /// Needs a handler to be set; writes -1 straight into the handler's counter.
        /// </summary>
        public void ResetDataBaseGenericEventCounter()
        {
            _Database.GenericEventCounter = -1;
        }

        /// <summary>
        /// This setter and the ones below forward only when a handler exists, so settings made
        /// before CreateDatabase or Load are not kept anywhere.
        /// </summary>
        public void SetStringSortSliceLength(int length)
        {
            if (_Database is not null)
            {
                _Database.StringSortSliceLength = length;
            }
        }

        public void SetMergeSortMaxMemoryInGB(int sizeGB)
        {
            if (_Database is not null)
            {
                _Database.MergeSortMaxMemoryInGB = sizeGB;
            }
        }

        public void SetStringCompareOptionIgnoreCase(bool flagIgnoreCase)
        {
            if (_Database is not null)
            {
                _Database.StringCompareOptionIgnoreCase = flagIgnoreCase;
            }
        }

        public void SetStringCompareCultureName(string cultName)
        {
            if (_Database is not null)
            {
                _Database.StringCompareCultureName = cultName;
            }
        }

        public void SetStringCompareOptionIgnoreSymbols(bool flagIgnoreSymbols)
        {
            if (_Database is not null)
            {
                _Database.StringCompareOptionIgnoreSymbols = flagIgnoreSymbols;
            }
        }

        public void SetStringCompareOptionIgnoreNonSpace(bool flagIgnoreNonSpace)
        {
            if (_Database is not null)
            {
                _Database.StringCompareOptionIgnoreNonSpace = flagIgnoreNonSpace;
            }
        }

        public void SetStringCompareOptionStringSort(bool flagStringSort)
        {
            if (_Database is not null)
            {
                _Database.StringCompareOptionStringSort = flagStringSort;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts with an empty statistics cache and no handler.
        /// </summary>
        public DatabaseWrapper()
        {
            _StatisticsCache = [];
        }

        #region for precomputed DB
        /// <summary>
        /// Used by Table.GetDatabase, which builds a new wrapper on each call, so statistics cached
        /// in one wrapper are not visible to another wrapper around the same handler.
        /// </summary>
        internal DatabaseWrapper(DBHandling.DatabaseHandler database) : this()
        {
            _Database = database;
        }
        #endregion
        #endregion

        #region Functions
        public bool CancelCallback(int countHandled, int countWritten, int countDatasets, DateTime startTime)
        {
            return _Database.CancelCallback(countHandled, countWritten, countDatasets, startTime);
        }

        public long GetPhysicalSizeInByte()
        {
            return _Database.GetPhysicalSizeInByte();
        }

        public void CancelOperation()
        {
            DBLogger.Info("CancelOperation");
            _Database.CancelOperation();
        }

        public void ResumeOperations()
        {
            DBLogger.Info("ResumeOperations");
            _Database.ResumeOperations();
        }

        /// <summary>
        /// Looks for the file name inside the handler's backup directory.
        /// </summary>
        public bool BackupFileExists(string fileName)
        {
            return File.Exists(Path.Combine(_Database.BackupDir, fileName));
        }

        public string GetBackupLocation()
        {
            return _Database.BackupDir;
        }
        public string GetDatabaseLocation()
        {
            return _Database.RootDir;
        }

        public string GetTmpLocation()
        {
            return _Database.TmpDir;
        }

        /// <summary>
        /// Built from the root path only; whether the "snapshot" folder exists is not checked.
        /// </summary>
        public string GetSnapshotLocation()
        {
            return Path.Combine(_Database.RootDir, "snapshot");
        }

        public string BackupTable(string tableName)
        {
            DBLogger.Debug("Create Backup of Table: " + tableName);
            return _Database.BackupTable(tableName);
        }
        /// <summary>
        /// Backs up by the table's name, so it behaves like the string overload.
        /// </summary>
        public string BackupTable(Table table)
        {
            DBLogger.Debug("Create Backup of Table: " + table.GetName());
            return _Database.BackupTable(table.GetName());
        }

        /// <summary>
        /// The restored table gets a fresh empty statistics entry, replacing any statistics cached
        /// earlier under the same name.
        /// </summary>
        public Table RestoreTable(string fileName)
        {
            DBLogger.Debug("Restore Backup File: " + fileName);
            Table table = new(_Database.RestoreTable(fileName));
            _StatisticsCache[table.GetName()] = [];
            return table;
        }

        public void Close()
        {
            DBLogger.Debug("Close Database");
            _Database.Close();
        }

        public void Delete()
        {
            DBLogger.Debug("Delete Database at " + _Database.RootDir);
            _Database.Delete();
        }

        public void Save(bool onlyDBFile = false)
        {
            DBLogger.Debug($"Save Database. Only DB File: {onlyDBFile}");
            _Database.Save(onlyDBFile);
        }
        public void Load(string rootDir)
        {
            DBLogger.Debug("Load Database from " + rootDir);
            // The handler is replaced and the statistics cache of the previous database is cleared.
            _Database = DBHandling.DatabaseHandler.Load(rootDir);
            _StatisticsCache.Clear();
        }

        public void UnlockDatabaseFile()
        {
            DBLogger.Debug("Unlock Database file");
            _Database.UnlockDatabaseFile();
        }

        /// <summary>
        /// Replaces the handler; the statistics cache is left as it is.
        /// </summary>
        public void CreateDatabase(string name, string rootDir)
        {
            DBLogger.Debug("Create Database with Name " + name + ", Root " + rootDir);
            _Database = new Database.DatabaseHandler(name, rootDir);
        }

        /// <summary>
        /// The cache entry uses the name the handler gave the table, then the handler's table is
        /// wrapped for the caller.
        /// </summary>
        public Table CreateTable(string tableName)
        {
            DBLogger.Debug("Create Table with Name " + tableName);
            var table = _Database.CreateTable(tableName);
            _StatisticsCache[table.Name] = [];
            return new Table(table);
        }

        /// <summary>
        /// The empty statistics entry is written before the table is handed to the handler.
        /// </summary>
        public void AddTable(Table table)
        {
            DBLogger.Debug("Add Table '" + table.GetName() + "'");
            _StatisticsCache[table.GetName()] = [];
            _Database.AddTable(table._Table);
        }

        /// <summary>
        /// Checks and drops in two separate calls.
        /// </summary>
        public void DropTableIfItExists(string tableName)
        {
            if (TableExists(tableName))
            {
                DropTable(tableName);
            }
        }

        /// <summary>
        /// The cache entry is removed only after the handler's drop returns, so a throwing drop
        /// leaves the cached statistics in place.
        /// </summary>
        public void DropTable(string tableName)
        {
            DBLogger.Debug("Drop Table: " + tableName);
            _Database.DropTable(tableName);
            _StatisticsCache.TryRemove(tableName, out _);
        }

        internal Table? TryGetTable(string tableName)
        {
            if (!_Database.TryGetTable(tableName, out var tableHandler))
            {
                return null;
            }
            return new Table(tableHandler);
        }

        /// <summary>
        /// Statistics are removed only when the handler reports that it actually dropped the table.
        /// </summary>
        internal void DropTableIfSame(Table table)
        {
            DBLogger.Debug("Drop Table if unchanged: " + table.GetName());
            bool dropped = _Database.DropTableIfSame(table._Table);
            if (dropped)
                _StatisticsCache.TryRemove(table.GetName(), out _);
        }

        public void DropTable(Table table)
        {
            DBLogger.Debug("Drop Table: " + table.GetName());
            _Database.DropTable(table._Table);
            _StatisticsCache.TryRemove(table.GetName(), out _);
        }

        /// <summary>
        /// The cache is cleared before the handler drops its tables.
        /// </summary>
        public void DropAll()
        {
            DBLogger.Debug("Drop all");
            _StatisticsCache.Clear();
            _Database.DropAll();
        }

        public bool TableExists(string tableName)
        {
            return _Database.TableExists(tableName);
        }
        public bool TableExists(Table table)
        {
            return _Database.TableExists(table._Table);
        }

        public Table GetTable(string tableName)
        {
            return new Table(_Database.GetTable(tableName));
        }

        /// <summary>
        /// Statistics move with the table: the entry under the old name is re-keyed to the new
        /// name, overwriting any entry there. If the old name had no entry, none is created for the
        /// new name.
        /// </summary>
        public void RenameTable(string oldName, string newName)
        {
            DBLogger.Debug("Rename Table from " + oldName + " to " + newName);
            _Database.RenameTable(oldName, newName);
            if (_StatisticsCache.TryRemove(oldName, out var oldStats))
                _StatisticsCache[newName] = oldStats;
        }

        /// <summary>
        /// True only when both the table entry and the column entry exist; the three overloads
        /// differ only in how the names are taken.
        /// </summary>
        public bool HasColumnStatistics(string tableName, string columnName)
        {
            if (_StatisticsCache.ContainsKey(tableName))
            {
                if (_StatisticsCache[tableName].ContainsKey(columnName))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasColumnStatistics(Table table, string columnName)
        {
            if (_StatisticsCache.ContainsKey(table.GetName()))
            {
                if (_StatisticsCache[table.GetName()].ContainsKey(columnName))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasColumnStatistics(Table table, BaseColumn column)
        {
            if (_StatisticsCache.ContainsKey(table.GetName()))
            {
                if (_StatisticsCache[table.GetName()].ContainsKey(column.GetName()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null table or column gives false with statistics null; otherwise this is a pure cache
        /// lookup that never computes.
        /// </summary>
        public bool TryGetColumnStatistics(Table table, BaseColumn column, out ColumnStatistics statistics)
        {
            statistics = null!;

            if (table is null || column is null)
            {
                return false;
            }

            if (!_StatisticsCache.TryGetValue(table.GetName(), out var columnStatsCache))
            {
                return false;
            }

            return columnStatsCache.TryGetValue(column.GetName(), out statistics!);
        }

        /// <summary>
        /// On a cache miss the table is looked up by name and statistics are computed through
        /// CalcColumnStats; on a hit the cached object is returned.
        /// </summary>
        public ColumnStatistics GetColumnStatistics(string tableName, string columnName)
        {
            if (!HasColumnStatistics(tableName, columnName))
            {
                var table = GetTable(tableName);
                var column = table.GetColumn(columnName);
                return CalcColumnStats(table, column);
            }
            return _StatisticsCache[tableName][columnName];
        }

        public ColumnStatistics GetColumnStatistics(Table table, string columnName)
        {
            if (!HasColumnStatistics(table, columnName))
            {
                var column = table.GetColumn(columnName);
                return CalcColumnStats(table, column);
            }
            return _StatisticsCache[table.GetName()][columnName];
        }

        public ColumnStatistics GetColumnStatistics(Table table, BaseColumn column)
        {
            if (!HasColumnStatistics(table, column))
            {
                return CalcColumnStats(table, column);
            }
            return _StatisticsCache[table.GetName()][column.GetName()];
        }

        public ColumnStatistics CalcColumnStats(Table table, BaseColumn column)
        {
            return CalcColumnStats(table.GetName(), column);
        }

        /// <summary>
        /// Statistics are computed from the column on every call. When typed values are complete
        /// they are stored, creating the table entry if needed and overwriting older statistics.
        /// Otherwise any older entry is removed, so later Get calls compute again instead of
        /// returning outdated values.
        /// </summary>
        public ColumnStatistics CalcColumnStats(string tableName, BaseColumn column)
        {
            var rawStats = column._Column.CalcStats();
            var cachedStats = new ColumnStatistics(rawStats);
            if (cachedStats.TypedValuesComplete)
            {
                var tableCache = _StatisticsCache.GetOrAdd(tableName, _ => []);
                tableCache[column.GetName()] = cachedStats;
            }
            else if (_StatisticsCache.TryGetValue(tableName, out var tableCache))
            {
                tableCache.TryRemove(column.GetName(), out _);
            }
            return cachedStats;
        }
        /// <summary>
        /// The callback is forwarded to the handler's cancel-callback registration.
        /// </summary>
        public void RegisterCallback(Action<int, int, int, double> callback)
        {
            _Database.RegisterCancelCallback(callback);
        }
        #endregion
    }
}
