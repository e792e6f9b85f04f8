/*
 * Compares long columns with a number kept as a NumberDataObject in the assignment.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class LongFilterSettings : NumberFilterSettings
    {
        /// <summary>The number compared with (a NumberDataObject of the assignment).</summary>
        [XmlIgnore]
        public long CompareValue
        {
            // The stored decimal is cast back to long, which drops any fraction; reads 0 when no
            // decimal is held.
            get => CompareDataObjectValue is decimal number ? (long)number : 0L;
            set => SetCompareDataObject(new NumberDataObject(value));
        }
    }
}
