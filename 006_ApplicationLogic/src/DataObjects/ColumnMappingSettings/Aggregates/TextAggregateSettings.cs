/*
 * Aggregates text columns by count, minimum or maximum; the XmlType name keeps this enum distinct
 * from the other AggregateTypes enums in XML.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable]
    public class TextAggregateSettings : BaseAggregateSettings
    {
        [XmlType("TextAggregateAggregateTypes")]
        public enum AggregateTypes
        {
            Count,
            Min,
            Max,
        }

        public AggregateTypes Aggregate { get; set; }
    }
}
