/*
 * A data object whose value is a string; the value constructor hands it to BaseDataObject.
 */
using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Holds a text.
    /// </summary>
    [Serializable]
    public class TextDataObject : BaseDataObject
    {
        public TextDataObject()
        {
        }

        public TextDataObject(string value) : base(value)
        {
        }
    }
}
