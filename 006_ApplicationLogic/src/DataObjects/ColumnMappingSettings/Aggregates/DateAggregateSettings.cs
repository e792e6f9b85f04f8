using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    /// <summary>
    /// The aggregates of date columns; time columns share them.
    /// </summary>
    [Serializable]
    public class DateAggregateSettings : BaseAggregateSettings
    {
        [XmlType("DateAggregateAggregateTypes")]
        public enum AggregateTypes
        {
            Count,
            Min,
            Max,
        }

        public AggregateTypes Aggregate { get; set; }
    }
}
