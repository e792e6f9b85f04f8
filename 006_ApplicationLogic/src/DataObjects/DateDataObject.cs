using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Holds a date (and time).
    /// </summary>
    [Serializable]
    public class DateDataObject : BaseDataObject
    {
        public DateDataObject()
        {
        }

        public DateDataObject(DateTime value) : base(value)
        {
        }
    }
}
