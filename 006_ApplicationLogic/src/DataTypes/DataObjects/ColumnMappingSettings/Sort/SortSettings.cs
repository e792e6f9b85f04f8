using System;

namespace ApplicationLogic.DataTypes.DataObjects.ColumnMappingSettings.Sort
{
    /// <summary>
    /// How a mapped column is sorted.
    /// </summary>
    [Serializable]
    public class SortSettings
    {
        public enum SortMode
        {
            Default,
            Asc,
            Desc,
        }

        public SortMode Mode { get; set; }
    }
}
