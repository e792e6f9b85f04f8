using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    /// <summary>
    /// How a mapped column is aggregated; one kind per column type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(LongAggregateSettings))]
    [XmlInclude(typeof(DecimalAggregateSettings))]
    [XmlInclude(typeof(TextAggregateSettings))]
    [XmlInclude(typeof(DateAggregateSettings))]
    [XmlInclude(typeof(TimeAggregateSettings))]
    [XmlInclude(typeof(BoolAggregateSettings))]
    [XmlInclude(typeof(GuidAggregateSettings))]
    [XmlInclude(typeof(NumberAggregateSettings))]
    public abstract class BaseAggregateSettings
    {
    }
}
