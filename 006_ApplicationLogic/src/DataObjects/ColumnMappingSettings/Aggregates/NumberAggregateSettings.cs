/*
 * Lists the aggregates shared by long and decimal columns. The XmlInclude attributes let XML
 * serialization write and read either subclass wherever this base type is declared, and XmlType
 * keeps the enum's XML name unique.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    /// <summary>
    /// The aggregates of number columns, shared by long and decimal columns.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(LongAggregateSettings))]
    [XmlInclude(typeof(DecimalAggregateSettings))]
    public abstract class NumberAggregateSettings : BaseAggregateSettings
    {
        [XmlType("NumberAggregateAggregateTypes")]
        public enum AggregateTypes
        {
            Sum,
            Count,
            Min,
            Max,
            Average,
            Median,
            StDev,
            Variance,
        }

        public AggregateTypes Aggregate { get; set; }
    }
}
