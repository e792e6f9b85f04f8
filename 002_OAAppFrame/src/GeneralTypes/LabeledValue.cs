using System;

namespace OAAppFrame.GeneralTypes
{
    /// <summary>
    /// A value with the label shown for it.
    /// </summary>
    [Serializable]
    public class LabeledValue
    {
        public string Label = "";
        public object Value;
    }
}
