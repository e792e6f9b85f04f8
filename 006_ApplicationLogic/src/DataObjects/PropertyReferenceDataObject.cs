using System;

namespace ApplicationLogic.DataObjects
{
    /// <summary>
    /// Points at a result or property of another node.
    /// </summary>
    [Serializable]
    public class PropertyReferenceDataObject : BaseDataObject
    {
        public PropertyReference Reference { get; set; }

        public PropertyReferenceDataObject()
        {
        }
    }
}
