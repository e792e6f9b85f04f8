/*
 * Aggregates bool columns, which can only be counted; XmlType keeps the nested enum's XML name
 * unique among the AggregateTypes enums.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable]
    public class BoolAggregateSettings : BaseAggregateSettings
    {
        [XmlType("BoolAggregateAggregateTypes")]
        public enum AggregateTypes
        {
            Count,
        }

        public AggregateTypes Aggregate { get; set; }
    }
}
