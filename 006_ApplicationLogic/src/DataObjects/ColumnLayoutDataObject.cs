using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// The layout of one column of a table result: the name shown for it, its position and
    /// width (-1 and NaN: not set) and its display format.
    /// </summary>
    [Serializable]
    public class ColumnLayoutDataObject : BaseDataObject
    {
        public string ColumnName { get; set; }

        public string ColumnDisplayName { get; set; }

        public int Position { get; set; } = -1;

        public double Width { get; set; } = double.NaN;

        public string Format { get; set; }

        public ColumnLayoutDataObject()
        {
        }

        public ColumnLayoutDataObject(string columnName)
        {
            ColumnName = columnName;
        }

        public bool HasColumnDisplayNameSet()
        {
            return !string.IsNullOrWhiteSpace(ColumnDisplayName);
        }
    }
}
