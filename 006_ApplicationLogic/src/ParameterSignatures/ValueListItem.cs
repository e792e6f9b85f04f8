using System;

namespace ApplicationLogic.ParameterSignatures
{
    /// <summary>
    /// An entry of a value list: the text shown and the value it stands for.
    /// </summary>
    [Serializable]
    public class ValueListItem
    {
        public string DisplayValue { get; set; }

        public object Value { get; set; }

        public ValueListItem()
        {
        }

        public ValueListItem(string displayValue, object value)
        {
            DisplayValue = displayValue;
            Value = value;
        }
    }
}
