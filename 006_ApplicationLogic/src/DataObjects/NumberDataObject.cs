/*
 * Wraps a decimal as a data object; the numeric filter settings store their compared numbers in
 * it.
 */
using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Holds a number.
    /// </summary>
    [Serializable]
    public class NumberDataObject : BaseDataObject
    {
        public NumberDataObject()
        {
        }

        public NumberDataObject(decimal value) : base(value)
        {
        }
    }
}
