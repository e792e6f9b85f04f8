/*
 * Wraps a TableHandler from the Database library, forwarding table, column and data-access calls
 * and turning returned columns into wrappers through BaseColumn.CreateColumnWrapper.
 * Column-not-found and duplicate-column exceptions from the handler become OAException with
 * localized messages and the handler's priority. Preview failures become OAException with priority
 * 1000. Most calls log at debug level through the DB logger of DatabaseWrapper. The parameterless
 * constructor leaves the handler null, so Load must run before any other member is used.
 */
using System.Globalization;
using ApplicationLogic.DatabaseWrapper.Columns;
using ApplicationLogic.DatabaseWrapper.Sets;
using ApplicationLogic.DatabaseWrapper.TableUtility;
using ApplicationLogic.Exceptions;
using DBHandling = Database;
using Database.Exceptions;

namespace ApplicationLogic.DatabaseWrapper
{
    public class Table
    {
        /// <summary>
        /// DatabaseWrapper reads this directly when adding, dropping or comparing tables.
        /// </summary>
        internal DBHandling.TableHandler _Table;

        #region checked
        /// <summary>
        /// Leaves the handler null; only Load fills it afterwards.
        /// </summary>
        public Table()
        {

        }

        internal Table(DBHandling.TableHandler tableHandler)
        {
            this._Table = tableHandler;
        }

        public long GetPhysicalSizeInByte()
        {
            return _Table.GetPhysicalSizeInByte();
        }

        public bool HasDataFiles()
        {
            return _Table.HasDataFiles();
        }

        public string GetName()
        {
            return _Table.Name;
        }

        public void SetName(string name)
        {
            _Table.SetName(name);
        }

        /// <summary>
        /// Returns a new DatabaseWrapper on each call, around the table's database handler, with an
        /// empty statistics cache of its own.
        /// </summary>
        public DatabaseWrapper GetDatabase()
        {
            return new DatabaseWrapper(_Table.Database);
        }

        public int GetColumnCount()
        {
            return _Table.ColumnCount;
        }

        public int GetRowCount()
        {
            return _Table.RowCount;
        }

        public void Save()
        {
            DatabaseWrapper.DBLogger.Debug("Save Table: " + GetName());
            _Table.Save();
        }
        public void Rebase()
        {
            DatabaseWrapper.DBLogger.Debug("Rebase Table: " + GetName());
            _Table.Rebase();
        }

        public List<BaseColumn> GetOriginalColumns()
        {
            DatabaseWrapper.DBLogger.Debug("Get original Columns from Table: " + GetName());
            var colList = new List<BaseColumn>();
            foreach (var col in _Table.GetOriginalColumns())
            {
                colList.Add(BaseColumn.CreateColumnWrapper(col));
            }
            return colList;
        }

        /// <summary>
        /// Builds one group for each distinct index set. For a loaded set, each matching column
        /// becomes its own one-element group. For an unloaded set, all matching columns of that set
        /// share one group. A null filter takes every column. Example: an unloaded set with A and B
        /// and filter ["A"] gives [A]. A filter that excludes both still adds an empty group for an
        /// unloaded set, while a loaded set adds nothing.
        /// </summary>
        public List<List<BaseColumn>> GroupColumnsByIndexSet(List<string>? columnNames = null)
        {
            var sameColsList = new List<List<BaseColumn>>();
            var indexSets = _Table.GetDistinctIndexSets();
            foreach (var set in indexSets)
            {
                var cols = _Table.GetColumnsWithIndexSet(set);
                if (set.IsLoaded)
                {
                    foreach (var col in cols)
                    {
                        if (columnNames is not null && !columnNames.Contains(col.Name))
                        {
                            continue;
                        }
                        sameColsList.Add([BaseColumn.CreateColumnWrapper(col)]);
                    }
                }
                else
                {
                    var sameCols = new List<BaseColumn>();
                    foreach (var col in cols)
                    {
                        if (columnNames is not null && !columnNames.Contains(col.Name))
                        {
                            continue;
                        }
                        sameCols.Add(BaseColumn.CreateColumnWrapper(col));
                    }
                    sameColsList.Add(sameCols);
                }
            }
            return sameColsList;
        }

        /// <summary>
        /// Replaces the handler with one loaded from the path into the given wrapper's database
        /// handler, which must already be set.
        /// </summary>
        public void Load(string path, DatabaseWrapper database)
        {
            DatabaseWrapper.DBLogger.Debug("Load Table from " + path);
            _Table = DBHandling.TableHandler.Load(path, database._Database);
        }

        /// <summary>
        /// The clone gets the new name and its own wrapper; this table is unchanged.
        /// </summary>
        public Table Clone(string newTableName)
        {
            DatabaseWrapper.DBLogger.Debug("Clone Table: " + GetName());
            return new Table(_Table.Clone(newTableName));
        }

        /// <summary>
        /// Forwards the name to replace and the new column's handler to the table handler.
        /// </summary>
        public void ReplaceColumn(string colNameToReplace, BaseColumn column)
        {
            DatabaseWrapper.DBLogger.Debug("Replace Column '" + colNameToReplace + "' in Table: " + GetName());
            _Table.ReplaceColumn(colNameToReplace, column._Column);
        }

        /// <summary>
        /// A duplicate name is reported as OAException with the column name and this table's name.
        /// </summary>
        public void AddColumn(BaseColumn column)
        {
            DatabaseWrapper.DBLogger.Debug("Add Column '" + column.GetName() + "' to Table: " + GetName());
            try
            {
                _Table.AddColumn(column._Column);
            }
            catch (DuplicateColumnException e)
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_DuplicateColumnException, e.ColumnName, GetName()),e.Priority);
            }
        }

        /// <summary>
        /// Columns are added one at a time, so a duplicate aborts the loop and leaves the columns
        /// added before it in place.
        /// </summary>
        public void AddColumns(params BaseColumn[] columns)
        {
            DatabaseWrapper.DBLogger.Debug($"Add {columns.Length} Columns to Table: {GetName()}");
            foreach (var column in columns)
            {
                AddColumn(column);
            }
        }

        /// <summary>
        /// Same one-by-one adding as the array overload.
        /// </summary>
        public void AddColumns(IEnumerable<BaseColumn> columns)
        {
            DatabaseWrapper.DBLogger.Debug("Add Columns to Table: " + GetName());
            foreach (var column in columns)
            {
                AddColumn(column);
            }
        }

        public void MoveColumn(string colName, int newPosition)
        {
            DatabaseWrapper.DBLogger.Debug($"Move Column '{colName}' in Table '{GetName()}' to Position {newPosition}");
            _Table.MoveColumn(colName, newPosition);
        }

        public void MoveColumn(BaseColumn column, int newPosition)
        {
            DatabaseWrapper.DBLogger.Debug($"Move Column '{column.GetName()}' in Table '{GetName()}' to Position {newPosition}");
            _Table.MoveColumn(column._Column, newPosition);
        }

        /// <summary>
        /// A missing column is reported as OAException, using the column and table names carried by
        /// the handler's exception.
        /// </summary>
        public BaseColumn GetColumn(string colName)
        {
            DatabaseWrapper.DBLogger.Debug($"Get Column '{colName}' from Table '{GetName()}'");
            try
            {
                return BaseColumn.CreateColumnWrapper(_Table.GetColumn(colName));
            }
            catch (ColumnNotFoundException e)
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnDoesNotExist, e.ColumnName, e.TableName), e.Priority);
            }
        }

        public List<BaseColumn> GetAllColumns()
        {
            DatabaseWrapper.DBLogger.Debug("Get all Columns from Table '" + GetName() + "'");
            var cols = new List<BaseColumn>();
            foreach (var col in _Table.GetAllColumns())
            {
                cols.Add(BaseColumn.CreateColumnWrapper(col));
            }
            return cols;
        }

        public void RemoveColumn(string colName)
        {
            DatabaseWrapper.DBLogger.Debug($"Remove Column '{colName}' from Table '{GetName()}'");
            _Table.RemoveColumn(colName);
        }

        public void RemoveColumn(BaseColumn column)
        {
            DatabaseWrapper.DBLogger.Debug($"Remove Column '{column.GetName()}' from Table '{GetName()}'");
            _Table.RemoveColumn(column._Column);
        }

        public void RenameColumn(string oldName, string newName)
        {
            DatabaseWrapper.DBLogger.Debug($"Rename Column '{oldName}' from Table '{GetName()}' to '{newName}'");
            _Table.RenameColumn(oldName, newName);
        }
        
        public List<string> GetColumnNames()
        {
            DatabaseWrapper.DBLogger.Debug("Get all Column Names from Table '" + GetName() + "'");
            return _Table.GetColumnNames();
        }

        /// <summary>
        /// Pairs names and types by position, so both lists must be in the same order, and names
        /// may not outnumber types. TryAdd keeps the first type when a name occurs twice.
        /// </summary>
        public Dictionary<string, Type> GetColumnTypeDict()
        {
            var names = _Table.GetColumnNames();
            var types = _Table.GetColumnTypes();

            var typeDict = new Dictionary<string, Type>();

            for (int i = 0; i < names.Count; i++)
            {
                typeDict.TryAdd(names[i], types[i]);
            }

            return typeDict;
        }

        public List<Type> GetColumnTypes()
        {
            DatabaseWrapper.DBLogger.Debug("Get all Column Types from Table '" + GetName() + "'");
            return _Table.GetColumnTypes();
        }

        /// <summary>
        /// Same positional pairing as GetColumnTypeDict, using the data types instead.
        /// </summary>
        public Dictionary<string, Type> GetColumnDataTypeDict()
        {
            var names = _Table.GetColumnNames();
            var types = _Table.GetColumnDataTypes();

            var dataTypeDict = new Dictionary<string, Type>();

            for (int i = 0; i < names.Count; i++)
            {
                dataTypeDict.TryAdd(names[i], types[i]);
            }

            return dataTypeDict;
        }
        public List<Type> GetColumnDataTypes()
        {
            DatabaseWrapper.DBLogger.Debug("Get all Column Datatypes from Table '" + GetName() + "'");
            return _Table.GetColumnDataTypes();
        }

        public bool ColumnExists(string colName)
        {
            return _Table.ColumnExists(colName);
        }
        #endregion

        /// <summary>
        /// BaseColumn.ConvertFromWrapper maps the wrapper type to the database type before the
        /// column is created; a duplicate name becomes OAException.
        /// </summary>
        public BaseColumn CreateColumn(string columnName, Type wrapperType)
        {
            DatabaseWrapper.DBLogger.Debug($"Create Column '{columnName}' of Type '{wrapperType.Name}' in Table '{GetName()}'");
            var type = BaseColumn.ConvertFromWrapper(wrapperType);
            try
            {
                return BaseColumn.CreateColumnWrapper(_Table.CreateColumn(columnName, type));
            }
            catch (DuplicateColumnException e)
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_DuplicateColumnException, e.ColumnName, GetName()), e.Priority);
            }
        }
        /// <summary>
        /// An unknown column name is reported as OAException instead of the handler's exception.
        /// </summary>
        public ColumnConnector GetColumnConnector(params string[] columnNames)
        {
            DatabaseWrapper.DBLogger.Debug($"Get ColumnConector with Columns '{string.Join(",", columnNames)}' for Table '{GetName()}'");
            try
            {
                return new ColumnConnector(_Table.GetColumnConnector(columnNames));
            }
            catch (DBHandling.Exceptions.ColumnNotFoundException e)
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnDoesNotExist, e.ColumnName, e.TableName), e.Priority);
            }
        }

        public ColumnConnector GetColumnConnector(List<string> columnNames)
        {
            DatabaseWrapper.DBLogger.Debug($"Get ColumnConector with Columns '{string.Join(",", columnNames)}' for Table '{GetName()}'");
            try
            {
                return new ColumnConnector(_Table.GetColumnConnector(columnNames));
            }
            catch (DBHandling.Exceptions.ColumnNotFoundException e)
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_ColumnDoesNotExist, e.ColumnName, e.TableName), e.Priority);
            }
        }
        /// <summary>
        /// Uses the current culture for parsing.
        /// </summary>
        public DynamicTableInserter GetDynamicInserter(bool textRecords, bool emptyAsNull = false, int detectionDepth = 100)
        {
            return GetDynamicInserter(textRecords, CultureInfo.CurrentCulture, emptyAsNull, detectionDepth);
        }
        /// <summary>
        /// The inserter is built around this wrapper, with the record flag, culture, empty-as-null
        /// flag and detection depth passed on unchanged.
        /// </summary>
        public DynamicTableInserter GetDynamicInserter(bool textRecords, CultureInfo cultInf, bool emptyAsNull = false, int detectionDepth = 100)
        {
            DatabaseWrapper.DBLogger.Debug($"Get dynamic Inserter for Table '{GetName()}'");
            return new DynamicTableInserter(this, textRecords, cultInf, emptyAsNull, detectionDepth);
        }

        /// <summary>
        /// Defaults to 1000 rows.
        /// </summary>
        public List<object> Preview(int previewAmount = 1000)
        {
            DatabaseWrapper.DBLogger.Debug($"Get Preview for Table '{GetName()}', Amount: {previewAmount}");
            return _Table.Preview(previewAmount);
        }

        /// <summary>
        /// The logged amount is toIndex minus fromIndex. A missing directory maps to the
        /// missing-table message; any other exception maps to the preview-failed message with the
        /// range. Both use priority 1000 and keep the original as inner exception.
        /// </summary>
        public object[] Preview(int fromIndex, int toIndex)
        {
            DatabaseWrapper.DBLogger.Debug($"Get Preview for Table '{GetName()}', Amount: {toIndex - fromIndex}");
            try
            {
                return _Table.Preview(fromIndex, toIndex);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new OAException(Application.LanguageHandler.AllText.Messages.Errors.T_ReqiredTableMissing, 1000, e);
            }
            catch (Exception e)
            {
                throw new OAException(string.Format(Application.LanguageHandler.AllText.Messages.Errors.T2_PreviewFailed, fromIndex, toIndex), 1000, e);
            }
        }
        /// <summary>
        /// Builds a new table from the handler, passing the position set's handler, the rebase flag
        /// and the selected columns through unchanged.
        /// </summary>
        public Table ApplyPositionSet(string newTableName, PositionSet positions, bool rebase, params string[] selectedColumns)
        {
            DatabaseWrapper.DBLogger.Debug($"Apply PositionSet to Table '{GetName()}' to create Table '{newTableName}'");
            return new Table(_Table.ApplyPositionSet(newTableName, positions._PositionSet, rebase, selectedColumns));
        }
    }
}
