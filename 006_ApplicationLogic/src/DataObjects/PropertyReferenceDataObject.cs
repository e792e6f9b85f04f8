/*
 * Carries a PropertyReference as a data object, and its display text falls back to that reference
 * when no text is set.
 */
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

        public PropertyReferenceDataObject(PropertyReference reference)
        {
            Reference = reference;
        }

        public override string DisplayValue
        {
            // Null or empty base text gives the reference's ToString, and a null reference gives
            // the empty string.
            get => base.DisplayValue is { Length: > 0 } text ? text : Reference?.ToString() ?? string.Empty;
            set => base.DisplayValue = value;
        }
    }
}
