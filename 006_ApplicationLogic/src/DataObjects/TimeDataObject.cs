using System;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class TimeDataObject : BaseDataObject
    {
        public TimeDataObject()
        {
        }
    }
}
