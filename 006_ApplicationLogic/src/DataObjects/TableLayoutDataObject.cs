using ApplicationLogic.DatabaseWrapper.Columns;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// The layout of a table result: its column layouts. A table result can offer its layout to
    /// the nodes below it (InheritTableLayout) and can pull the layout of a parent's table result
    /// (PullParentTableLayout, optionally of the table result named PullParentTableLayoutTabRefName,
    /// replacing the local layout when PullParentTableLayoutReplaceLocal is set); the table
    /// references it inherited from are kept in ParentTableRefInfoList.
    /// </summary>
    [Serializable]
    public class TableLayoutDataObject : BaseDataObject
    {
        public Guid GlobalID { get; set; }

        public List<ColumnLayoutDataObject> ColumnLayouts { get; set; } = new List<ColumnLayoutDataObject>();

        public bool InheritTableLayout { get; set; }

        public bool PullParentTableLayout { get; set; }

        public string PullParentTableLayoutTabRefName { get; set; }

        public bool PullParentTableLayoutReplaceLocal { get; set; }

        public PropertyReference LastLayoutInheritanceFromTableRef { get; set; }

        public List<PropertyReference> ParentTableRefInfoList { get; set; } = new List<PropertyReference>();

        public TableLayoutDataObject()
        {
        }

        public ColumnLayoutDataObject GetColumnLayout(string columnName)
        {
            return ColumnLayouts.FirstOrDefault(layout => layout != null && string.Equals(layout.ColumnName, columnName, StringComparison.Ordinal));
        }

        /// <summary>
        /// Keeps only the column layouts of columns that the base table has with the same data
        /// type as the parent table (a layout pulled from a parent only fits where both tables
        /// have the column alike).
        /// </summary>
        public void RemoveAllColumnsNotMatchingBaseColumns(List<BaseColumn> baseColumns, List<BaseColumn> parentColumns)
        {
            Dictionary<string, Type> baseTypes = new Dictionary<string, Type>(StringComparer.Ordinal);
            foreach (BaseColumn column in baseColumns ?? new List<BaseColumn>())
            {
                baseTypes.TryAdd(column.GetName(), column.GetDataType());
            }
            Dictionary<string, Type> parentTypes = new Dictionary<string, Type>(StringComparer.Ordinal);
            foreach (BaseColumn column in parentColumns ?? new List<BaseColumn>())
            {
                parentTypes.TryAdd(column.GetName(), column.GetDataType());
            }
            ColumnLayouts.RemoveAll(layout => layout == null
                || !baseTypes.TryGetValue(layout.ColumnName ?? string.Empty, out Type baseType)
                || (parentTypes.TryGetValue(layout.ColumnName, out Type parentType) && parentType != baseType));
        }

        /// <summary>
        /// Drops the column layouts; with clearInheritance also what was inherited.
        /// </summary>
        public void Clear(bool clearInheritance)
        {
            ColumnLayouts.Clear();
            if (clearInheritance)
            {
                ParentTableRefInfoList.Clear();
                LastLayoutInheritanceFromTableRef = null;
            }
        }

        public void ImportParentTableRefInfos(HashSet<PropertyReference> parentTableReferences)
        {
            if (parentTableReferences == null)
            {
                return;
            }
            foreach (PropertyReference reference in parentTableReferences)
            {
                if (reference != null && !ParentTableRefInfoList.Contains(reference))
                {
                    ParentTableRefInfoList.Add(reference);
                }
            }
        }

        /// <summary>
        /// Takes over the column layouts of the given layout: a column layout of the same column
        /// replaces the local one in its place, others are added after the local ones.
        /// </summary>
        public void ImportMerge(TableLayoutDataObject layout)
        {
            if (layout?.ColumnLayouts == null)
            {
                return;
            }
            foreach (ColumnLayoutDataObject columnLayout in layout.ColumnLayouts.Where(l => l != null))
            {
                int index = ColumnLayouts.FindIndex(local => local != null && string.Equals(local.ColumnName, columnLayout.ColumnName, StringComparison.Ordinal));
                if (index >= 0)
                {
                    ColumnLayouts[index] = columnLayout;
                }
                else
                {
                    ColumnLayouts.Add(columnLayout);
                }
            }
        }
    }
}
