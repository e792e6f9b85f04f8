using ApplicationLogic.DataObjects;
using ApplicationLogic.DatabaseWrapper.Columns;
using System.Collections.Generic;

namespace ApplicationLogic.Tree
{
    /// <summary>
    /// What a node hands down when a table result inherits its layout: the parent's table
    /// reference and layout, the parent table's columns and the references the parent itself
    /// inherited from.
    /// </summary>
    public class TableLayoutInheritanceWrapper
    {
        public PropertyReference TableReference { get; set; }

        public TableLayoutDataObject TableLayout { get; set; }

        public List<BaseColumn> ParentTableColumnsList { get; set; } = new List<BaseColumn>();

        public HashSet<PropertyReference> ParentTableReferencesSet { get; set; } = new HashSet<PropertyReference>();
    }
}
