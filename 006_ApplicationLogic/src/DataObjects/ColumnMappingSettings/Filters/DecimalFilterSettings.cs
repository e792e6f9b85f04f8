using System;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class DecimalFilterSettings : NumberFilterSettings
    {
        public decimal CompareValue { get; set; }
    }
}
