/*
 * Decimal columns use the number aggregates unchanged.
 */
using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Aggregates
{
    [Serializable]
    public class DecimalAggregateSettings : NumberAggregateSettings
    {
    }
}
