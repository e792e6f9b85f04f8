using System;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class ResultLayoutDataObject : BaseDataObject
    {
        public string DisplayName { get; set; }

        public ResultLayoutDataObject()
        {
        }
    }
}
