using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    /// <summary>
    /// The filter criteria of date columns; time columns use the ones that fit a time.
    /// </summary>
    [Serializable]
    public class DateFilterSettings : BaseFilterSettings
    {
        [XmlType("DateFilterFilterCriteria")]
        public enum FilterCriteria
        {
            Equal,
            NotEqual,
            BeforeExclusive,
            BeforeIncusive,
            AfterExclusive,
            AfterInclusive,
            DayOfWeek,
            DayOfMonth,
            Month,
            EndOfMonth,
            Null,
            NotNull,
        }

        public FilterCriteria Criteria { get; set; }

        public DateTime CompareValue { get; set; }

        /// <summary>The day of week, day of month or month compared with.</summary>
        public int CompareNumber { get; set; }
    }
}
