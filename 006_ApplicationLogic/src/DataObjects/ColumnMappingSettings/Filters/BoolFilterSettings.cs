using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class BoolFilterSettings : BaseFilterSettings
    {
        [XmlType("BoolFilterFilterCriteria")]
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
