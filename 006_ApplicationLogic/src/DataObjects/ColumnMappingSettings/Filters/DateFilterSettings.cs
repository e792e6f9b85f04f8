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

        /// <summary>
        /// The moment compared with (a DateDataObject of the assignment; a TimeDataObject for
        /// time columns).
        /// </summary>
        [XmlIgnore]
        public DateTime CompareValue
        {
            get => CompareDataObjectValue is DateTime moment ? moment : default;
            set => SetCompareDataObject(this is TimeFilterSettings ? new TimeDataObject { Value = value } : new DateDataObject(value));
        }

        /// <summary>The day of week, day of month or month compared with (a NumberDataObject of the assignment).</summary>
        [XmlIgnore]
        public int CompareNumber
        {
            get => CompareDataObjectValue is decimal number ? (int)number : 0;
            set => SetCompareDataObject(new NumberDataObject(value));
        }
    }
}
