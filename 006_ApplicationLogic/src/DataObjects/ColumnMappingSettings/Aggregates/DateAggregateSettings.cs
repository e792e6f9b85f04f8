using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    /// <summary>
    /// The aggregates of date columns; time columns share them.
    /// </summary>
    [Serializable]
    public class DateAggregateSettings : BaseAggregateSettings
    {
        public enum AggregateTypes
        {
            Count,
            Min,
            Max,
        }

        public AggregateTypes Aggregate { get; set; }
    }
}
