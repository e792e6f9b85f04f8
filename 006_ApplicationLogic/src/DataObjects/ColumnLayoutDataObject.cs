using System;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class ColumnLayoutDataObject : BaseDataObject
    {
        public string ColumnName { get; set; }

        public string ColumnDisplayName { get; set; }

        public ColumnLayoutDataObject()
        {
        }

        public bool HasColumnDisplayNameSet()
        {
            return !string.IsNullOrWhiteSpace(ColumnDisplayName);
        }
    }
}
