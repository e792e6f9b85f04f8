using System;
using System.Xml.Serialization;

namespace ApplicationLogic.DataObjects.ColumnMappingSettings.Filters
{
    /// <summary>
    /// How a mapped column is filtered; one kind per column type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TextFilterSettings))]
    [XmlInclude(typeof(LongFilterSettings))]
    [XmlInclude(typeof(DecimalFilterSettings))]
    [XmlInclude(typeof(DateFilterSettings))]
    [XmlInclude(typeof(TimeFilterSettings))]
    [XmlInclude(typeof(BoolFilterSettings))]
    public abstract class BaseFilterSettings
    {
        /// <summary>A reference assignment when the compared value comes from another node.</summary>
        public Assignments.BaseAssignment Assignment { get; set; }
    }
}
