using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class LongFilterSettings : NumberFilterSettings
    {
        public long CompareValue { get; set; }
    }
}
