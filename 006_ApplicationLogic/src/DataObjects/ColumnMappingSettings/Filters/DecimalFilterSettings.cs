/*
 * Compares decimal columns with a number kept as a NumberDataObject in the assignment.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class DecimalFilterSettings : NumberFilterSettings
    {
        /// <summary>The number compared with (a NumberDataObject of the assignment).</summary>
        [XmlIgnore]
        public decimal CompareValue
        {
            // Reads 0 when the assignment holds no decimal, e.g. a reference.
            get => CompareDataObjectValue is decimal number ? number : 0M;
            set => SetCompareDataObject(new NumberDataObject(value));
        }
    }
}
