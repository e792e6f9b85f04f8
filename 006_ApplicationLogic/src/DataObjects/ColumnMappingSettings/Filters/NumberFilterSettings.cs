using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    /// <summary>
    /// The filter criteria of number columns, shared by long and decimal columns.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(LongFilterSettings))]
    [XmlInclude(typeof(DecimalFilterSettings))]
    public abstract class NumberFilterSettings : BaseFilterSettings
    {
        [XmlType("NumberFilterFilterCriteria")]
        public enum FilterCriteria
        {
            Equal,
            NotEqual,
            Greater,
            GreaterOrEqual,
            Lesser,
            LesserOrEqual,
            Null,
            NotNull,
        }

        public FilterCriteria Criteria { get; set; }
    }
}
