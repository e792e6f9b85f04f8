using System;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class NumberDataObject : BaseDataObject
    {
        public NumberDataObject()
        {
        }
    }
}
