using System;

namespace ApplicationLogic.DataObjects
{
    [Serializable]
    public class TextDataObject : BaseDataObject
    {
        public TextDataObject()
        {
        }
    }
}
