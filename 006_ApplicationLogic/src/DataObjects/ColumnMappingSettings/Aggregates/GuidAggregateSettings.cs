/*
 * Aggregates Guid columns, which can only be counted; the XmlType name keeps this enum apart from
 * the other AggregateTypes enums.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable]
    public class GuidAggregateSettings : BaseAggregateSettings
    {
        [XmlType("GuidAggregateAggregateTypes")]
        public enum AggregateTypes
        {
            Count,
        }

        public AggregateTypes Aggregate { get; set; }
    }
}
