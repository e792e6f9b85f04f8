using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable]
    public class TextAggregateSettings : BaseAggregateSettings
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
