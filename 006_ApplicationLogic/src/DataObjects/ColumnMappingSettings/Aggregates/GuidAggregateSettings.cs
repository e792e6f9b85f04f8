using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable]
    public class GuidAggregateSettings : BaseAggregateSettings
    {
        public enum AggregateTypes
        {
            Count,
        }

        public AggregateTypes Aggregate { get; set; }
    }
}
