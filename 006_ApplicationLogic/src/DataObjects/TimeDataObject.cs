using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Holds a time of day or duration.
    /// </summary>
    [Serializable]
    public class TimeDataObject : BaseDataObject
    {
        public TimeDataObject()
        {
        }

        public TimeDataObject(TimeSpan value) : base(value)
        {
        }
    }
}
