/*
 * Filters bool columns by a fixed criterion or against a referenced value; the compared bool is
 * kept in the inherited assignment.
 */
using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    [Serializable]
    public class BoolFilterSettings : BaseFilterSettings
    {
        [XmlType("BoolFilterFilterCriteria")]
        public enum FilterCriteria
        {
            True,
            False,
            Null,
            NotNull,
            Reference,
        }

        public FilterCriteria Criteria { get; set; }

        /// <summary>The value compared with (a BoolDataObject of the assignment).</summary>
        [XmlIgnore]
        public bool CompareValue
        {
            // Anything other than a stored true reads as false, including no value or a reference
            // assignment.
            get => CompareDataObjectValue is true;
            set => SetCompareDataObject(new BoolDataObject(value));
        }
    }
}
