using System;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class DateDataObject : BaseDataObject
    {
        public DateDataObject()
        {
        }
    }
}
