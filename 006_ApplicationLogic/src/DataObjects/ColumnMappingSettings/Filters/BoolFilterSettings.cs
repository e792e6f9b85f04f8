using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class BoolFilterSettings : BaseFilterSettings
    {
        public enum FilterCriteria
        {
            True,
            False,
            Null,
            NotNull,
            Reference,
        }

        public FilterCriteria Criteria { get; set; }

        public bool CompareValue { get; set; }
    }
}
