/*
 * A serializable snapshot taken when a node is copied. It holds the copied handler, a detached
 * clone of the source's parent, a session id, and, per table reference, the column types and
 * display names read from the source app's project database. DoesColumnMatchExist later compares
 * that snapshot with a target table or a single column name. The table overload records in
 * ColumnRenameDict the renames that made the match work. The parameterless constructor creates
 * every collection, so none is null after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ApplicationLogic.DataObjects;
using ApplicationLogic.DatabaseWrapper;
using ApplicationLogic.DatabaseWrapper.Columns;
using OAAppFrame.GeneralTypes;

namespace ApplicationLogic.Tree
{
    [System.Serializable]
    public class HandlerCopyContainer
    {
        #region Public properties

        public BaseNodeHandler NodeHandler { get; set; }

        /// <summary>
        /// Clone of the source's parent made with all clone flags false, so it no longer depends on
        /// the live tree. It stays null when there is no source or the source has no parent.
        /// </summary>
        public BaseNodeHandler OrgParentNodeHandler { get; set; }

        public List<HandlerCopyContainerTabRefColumnInfo> ColumnInfoList { get; set; }

        /// <summary>
        /// Written only by the table overload of DoesColumnMatchExist. Keys are stored column names
        /// and values are the display names found as columns in the target table. It is cleared at
        /// the start of each call and after each failed candidate.
        /// </summary>
        public SerializableDictionary<string, string> ColumnRenameDict { get; set; }

        /// <summary>
        /// Stays Guid.Empty unless the constructor supplies one.
        /// </summary>
        public Guid SessionID { get; set; }

        #endregion Public properties

        #region Constructors

        public HandlerCopyContainer()
        {
            this.ColumnInfoList = new List<HandlerCopyContainerTabRefColumnInfo>();
            this.SessionID = Guid.Empty;
            this.ColumnRenameDict = new SerializableDictionary<string, string>();
        }

        /// <summary>
        /// Column info is read from nodeOrg, not node, so it reflects the original's project
        /// database.
        /// </summary>
        public HandlerCopyContainer(BaseNodeHandler node, BaseNodeHandler nodeOrg, Guid sessionID) : this()
        {
            this.NodeHandler = node;

            if (nodeOrg != null && nodeOrg.ParentHandler != null)
            {
                // Clone the parent handler to store it. Then this object will be independent from the current session settings.
                this.OrgParentNodeHandler = nodeOrg.ParentHandler.Clone(false, false, false);
            }

            this.SessionID = sessionID;

            // Fill the dicts
            this.FillColumnInfoDict(nodeOrg);
        }

        /// <summary>
        /// Only app nodes with an App contribute. Each table-reference property whose table exists
        /// adds one info entry, and missing tables are skipped, so the list can be shorter than the
        /// number of references. TryAdd keeps the first value when a column name repeats.
        /// </summary>
        private void FillColumnInfoDict(BaseNodeHandler node)
        {
            if (!(node is AppNodeHandler app) || app.App is null)
            {
                return;
            }

            foreach (var property in app.App.Properties)
            {
                if (property.Value is ApplicationLogic.DataObjects.TableReferenceDataObject tabProp &&
                    app.Project.Database.TableExists(tabProp.TableName))
                {
                    Table table = app.Project.Database.GetTable(tabProp.TableName);
                    HandlerCopyContainerTabRefColumnInfo cInfo = new();

                    foreach (BaseColumn col in table.GetAllColumns())
                    {
                        _ = cInfo.ColTypeDict.TryAdd(col.GetName(), col.GetDataType().ToString());

                        // A display name is recorded only when the column's layout sets one, keyed
                        // by the layout's ColumnName.
                        ColumnLayoutDataObject cLayout = app.GetColumnLayout(col.GetName());

                        if (cLayout != null && cLayout.HasColumnDisplayNameSet())
                        {
                            _ = cInfo.DisplayNameDict.TryAdd(cLayout.ColumnName, cLayout.ColumnDisplayName);
                        }
                    }

                    this.ColumnInfoList.Add(cInfo);
                }
            }
        }

        /// <summary>
        /// True when one stored info set accounts for every name in colNames. A name counts if the
        /// table has it with the same type text. If the table lacks it, it counts when it is a
        /// stored column whose display name is a table column of the stored type. Example: stored
        /// A:Int with display Amount, table Amount:Int, names {A}: match, renames {A: Amount}.
        /// Empty or null inputs give false.
        /// </summary>
        public bool DoesColumnMatchExist(Table table, HashSet<string> colNames)
        {
            if (this.ColumnInfoList is null || this.ColumnInfoList.Count == 0
                || colNames is null || colNames.Count == 0)
            {
                return false;
            }

            if (table is null || table.GetColumnCount() == 0)
            {
                return false;
            }

            this.ColumnRenameDict.Clear();

            // Types are compared as ToString text, matching how the stored types were captured.
            Dictionary<string, string> tableColumnTypes = [];

            foreach (string col in table.GetColumnNames())
            {
                _ = tableColumnTypes.TryAdd(col, table.GetColumn(col).GetDataType().ToString());
            }

            foreach (HandlerCopyContainerTabRefColumnInfo cInfo in this.ColumnInfoList)
            {
                int matchCount = 0;

                foreach (string colName in colNames)
                {
                    // First check whether colname refers to an existing column of the same type
                    if (tableColumnTypes.ContainsKey(colName)
                        && cInfo.ColTypeDict.ContainsKey(colName)
                        && string.Equals(tableColumnTypes[colName], cInfo.ColTypeDict[colName]))
                    {
                        matchCount++;
                    }
                    else if (!tableColumnTypes.ContainsKey(colName) && cInfo.DisplayNameDict.Count > 0)
                    {
                        // Display name check. Check whether we got the disp name
                        foreach (string storedColName in cInfo.DisplayNameDict.Keys)
                        {
                            if (storedColName.Equals(colName)
                                && cInfo.ColTypeDict.ContainsKey(storedColName)
                                && tableColumnTypes.ContainsKey(cInfo.DisplayNameDict[storedColName])
                                && cInfo.ColTypeDict[storedColName].Equals(tableColumnTypes[cInfo.DisplayNameDict[storedColName]]))
                            {
                                _ = this.ColumnRenameDict.TryAdd(storedColName, cInfo.DisplayNameDict[storedColName]);

                                matchCount++;

                                break;
                            }
                        }
                    }
                }

                // Every name must match within one info set. On a partial match the renames are
                // discarded before the next set is tried, so the dictionary only ever holds the
                // winning set's renames.
                if (matchCount == colNames.Count)
                {
                    return true;
                }
                else
                {
                    this.ColumnRenameDict.Clear();
                }
            }

            return false;
        }

        /// <summary>
        /// Single-name check: the first info set whose display map has this stored column fills
        /// colTypeStr and colNameMatch. The ref values are left as they were when the result is
        /// false.
        /// </summary>
        public bool DoesColumnMatchExist(string colName, ref string colTypeStr, ref string colNameMatch)
        {
            if (this.ColumnInfoList is null || this.ColumnInfoList.Count == 0)
            {
                return false;
            }

            foreach (HandlerCopyContainerTabRefColumnInfo cInfo in this.ColumnInfoList)
            {
                if (cInfo.DoesColumnMatchDisplayNameDict(colName, ref colTypeStr, ref colNameMatch))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Constructors
    }
}
