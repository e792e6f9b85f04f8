/*
 * Wraps a yes/no value as a data object; unless display text is set, it shows the bool as text.
 */
using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Holds a yes/no value.
    /// </summary>
    [Serializable]
    public class BoolDataObject : BaseDataObject
    {
        /// <summary>
        /// Leaves Value null, so DisplayValue is empty; XmlSerializer needs this parameterless
        /// constructor.
        /// </summary>
        public BoolDataObject()
        {
        }

        public BoolDataObject(bool value) : base(value)
        {
        }
    }
}
