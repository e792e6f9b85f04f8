using ApplicationLogic.DatabaseWrapper.Columns;
using System;
using System.Collections.Generic;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// The layout of a table result (columns, their names and widths), which a table result can
    /// inherit from a parent table reference.
    /// </summary>
    [Serializable]
    public class TableLayoutDataObject : BaseDataObject
    {
        public Guid GlobalID { get; set; }

        public bool InheritTableLayout { get; set; }

        public bool PullParentTableLayout { get; set; }

        public string PullParentTableLayoutTabRefName { get; set; }

        public bool PullParentTableLayoutReplaceLocal { get; set; }

        public PropertyReference LastLayoutInheritanceFromTableRef { get; set; }

        public List<PropertyReference> ParentTableRefInfoList { get; set; } = new List<PropertyReference>();

        public TableLayoutDataObject()
        {
        }

        public void RemoveAllColumnsNotMatchingBaseColumns(List<BaseColumn> baseColumns, List<BaseColumn> parentColumns)
        {
            throw new NotImplementedException();
        }

        public void Clear(bool clearInheritance)
        {
            throw new NotImplementedException();
        }

        public void ImportParentTableRefInfos(HashSet<PropertyReference> parentTableReferences)
        {
            throw new NotImplementedException();
        }

        public void ImportMerge(TableLayoutDataObject layout)
        {
            throw new NotImplementedException();
        }
    }
}
