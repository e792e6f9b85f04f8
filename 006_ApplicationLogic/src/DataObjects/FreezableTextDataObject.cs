using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// A text result that is kept in a backup file when its app is frozen.
    /// </summary>
    [Serializable]
    public class FreezableTextDataObject : TextDataObject
    {
        public FreezableTextDataObject()
        {
        }

        public FreezableTextDataObject(string value) : base(value)
        {
        }
    }
}
