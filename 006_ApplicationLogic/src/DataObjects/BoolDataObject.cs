using System;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class BoolDataObject : BaseDataObject
    {
        public BoolDataObject()
        {
        }
    }
}
